/*
 * Draws and edits one debug-menu value of type T inside a submenu panel. OnGUI insets the element
 * by padding, then chooses a control from T: enums get a button that cycles values, strings a text
 * field, bools a toggle, and numeric types a slider. Every draw reads the current value through
 * the definition's query delegate, and any edit is passed to OnChange. The numeric slider always
 * runs from 0 to 1: NormalizeNumericValue maps the current value into that range and
 * DenormalizeNumericValue maps the slider back, both by switching on T's TypeCode. A T that
 * matches none of the checks draws nothing and reports no change.
 */
using System;

using UnityEngine;

/// <summary>
///  Entries of value-labeled types in the debug menu, consisting of:
///  various primitive numeric types; bool; string; and Enum.
/// 
///  NOTE: Enum menu entries are similar to boolean entries, but are rendered as labels
///          which are buttons that can be clicked to cycle through possible values.
/// 
///  NOTE: It is not possible to find the value of a generic type constraint in C#, so
///  we instead restrict ourselves to IComparable types absent the functionality.
/// </summary>
/// <typeparam name="T">The managed value type: must be IComparable</typeparam>
public class GUIDebugMenuEntryValueType<T> : GUIDebugMenuEntry where T:IComparable
{
    /// <summary>
    /// Slider position in [0, 1]; it is recomputed from the current value on every numeric draw, so
    /// outside changes to the value show up on the slider.
    /// </summary>
    protected double mSliderValue;

    public GUIDebugMenuEntryValueType(GUIDebugMenuItemDefinition definition)
        : base(definition)
    {
        mSliderValue = 0;
    }

    private bool IsStringType()
    {
        return (TypeCode.String == Type.GetTypeCode(typeof(T)));
    }

    private bool IsBooleanType()
    {
        return TypeCode.Boolean == Type.GetTypeCode(typeof(T));
    }

    private bool IsEnumType()
    {
        return typeof(T).IsEnum;
    }

    private string[] GetEnumStrings()
    {
        return IsEnumType() ? Enum.GetNames(typeof(T)) : null;
    }

    private int GetEnumCount()
    {
        return IsEnumType() ? Enum.GetValues(typeof(T)).Length : 0;
    }

    private bool IsNumericType()
    {
        bool numericType = false;
        // Enums must be excluded first because Type.GetTypeCode of an enum returns its underlying
        // integer code, which would otherwise count as numeric.
        if (false == IsEnumType())
        {
            TypeCode typeCode = Type.GetTypeCode(typeof(T));
            numericType = (TypeCode.SByte == typeCode) || (TypeCode.Byte == typeCode)
                       || (TypeCode.Char == typeCode) || (TypeCode.Int16 == typeCode)
                       || (TypeCode.UInt16 == typeCode) || (TypeCode.Int32 == typeCode)
                       || (TypeCode.UInt32 == typeCode) || (TypeCode.Int64 == typeCode)
                       || (TypeCode.UInt64 == typeCode) || (TypeCode.Single == typeCode)
                       || (TypeCode.Double == typeCode) || (TypeCode.Decimal == typeCode);
        }
        return numericType;
    }

    /// <summary>
    /// Linear search for the current value among T's values. For an enum {A, B, C} holding C, it
    /// returns 2 and sets count to 3. If no value matches, the loop leaves the index at 3, the
    /// range check fails and it returns -1. The query delegate must return a boxed T, because an
    /// enum's CompareTo rejects a different type.
    /// </summary>
    private int GetEnumCurrentValueIndex(ref int count)
    {
        T[] values = (T[])Enum.GetValues(typeof(T));
        int currentValueIndex = 0;

        foreach (T value in values)
        {
            if (0 == ((IComparable)value).CompareTo(mDefinition.queryCurrentValue(this)))
            {
                break;
            }
            ++currentValueIndex;
        }

        count = (null != values) ? values.Length : 0;

        // Any index outside 0 to count - 1 is reported as -1, which callers treat as "not
        // drawable".
        return ((null != values) && (0 <= currentValueIndex) && (currentValueIndex < values.Length)) ? currentValueIndex : -1;
    }

    /// <summary>
    /// Moves to the neighbouring enum value in GetValues order and sends it through OnChange;
    /// nothing happens when the current value cannot be found.
    /// </summary>
    private void CycleEnumValue(int direction)
    {
        T[] values = (T[])Enum.GetValues(typeof(T));
        int currentValueIndexCount = 0;
        int currentValueIndex = GetEnumCurrentValueIndex(ref currentValueIndexCount);

        if ((null != values) && (0 <= currentValueIndex) && (currentValueIndex < values.Length))
        {
            if (0 < direction)
            {
                // Forward steps wrap around: from index 2 of 3, the index becomes 3, which equals
                // the length, so it returns to 0.
                if (++currentValueIndex == values.Length)
                {
                    currentValueIndex = 0;
                }
            }
            else
            {
                // Backward steps do not wrap: from index 0 the index stays at 0.
                if (--currentValueIndex < 0)
                {
                    currentValueIndex = 0;
                }
            }
            OnChange(values[currentValueIndex]);
        }
    }

    public override bool OnGUI(float top, float left)
    {
        GUIDebugMenu menu = GetParentMenu();

        float padding = menu.DisplaySettings.guiElementPadding;
        float verticalPadding = menu.DisplaySettings.guiElementPadding;
        // The control fills the panel width minus padding on both sides and the scroll bar. With
        // the default settings, 300 - 2 * 5 - 18 = 272 wide and 64 - 2 * 5 = 54 high.
        float width = menu.GetMenuWidth() - 2 * padding - menu.DisplaySettings.guiScrollBarThicknessHint;
        float height = menu.GetDefaultElementHeight() - 2 * verticalPadding;
        bool valueChanged = false;

        top += verticalPadding;
        left += padding;

        //  Handle enums.
        if (IsEnumType())
        {
            valueChanged = OnGUIEnum(top, left, width, height);
        }
        //  Handle strings.
        else if (IsStringType())
        {
            valueChanged = OnGUIString(top, left, width, height);
        }
        //  Handle booleans.
        else if (IsBooleanType())
        {
            valueChanged = OnGUIBoolean(top, left, width, height);
        }
        //  Handle primitive numerics.
        else if (IsNumericType())
        {
            TypeCode typeCode = Type.GetTypeCode(typeof(T));
            valueChanged = OnGUINumeric(top, left, width, height, typeCode);
        }
        return valueChanged;
    }

    private bool OnGUIString(float top, float left, float width, float height)
    {
        GUIDebugMenu menu = GetParentMenu();
        string oldValue = GetCurrentValue() as string;
        string newValue = null;
        float labelTop = top;
        float labelHeight = height * 0.5f;
        float valueTop = labelTop + labelHeight;
        float valueHeight = labelHeight;
        bool valueChanged = false;

        // A null string is shown as empty, so the text field gets a value and the Equals
        // comparison below has a non-null receiver.
        if (null == oldValue)
        {
            oldValue = string.Empty;
        }

        GUI.color = menu.DisplaySettings.textLabelColor;
        GUI.Label(new Rect(left, labelTop, width, labelHeight), GetLabel());

        GUI.color = menu.DisplaySettings.textValueColor;
        newValue = GUI.TextField(new Rect(left, valueTop, width, valueHeight), oldValue);
        // Only a real edit calls OnChange; GUI.changed alone can be set by other controls in the
        // same event.
        if (GUI.changed && false == newValue.Equals(oldValue))
        {
            OnChange(newValue);
            valueChanged = true;
        }

        GUI.color = menu.DisplaySettings.defaultColor;

        return valueChanged;
    }

    private bool OnGUIEnum(float top, float left, float width, float height)
    {
        string[] choiceStrings = GetEnumStrings();
        int choiceCount = 0;
        int currentValueIndex = GetEnumCurrentValueIndex(ref choiceCount);
        bool valueChanged = false;

        // The label and button are drawn only when the current value is one of T's defined values;
        // otherwise the entry is left blank.
        if ((0 <= currentValueIndex) && (currentValueIndex < choiceCount))
        {
            GUIDebugMenu menu = GetParentMenu();
            float labelTop = top;
            float labelHeight = height * 0.5f;
            float valueTop = labelTop + labelHeight;
            float valueHeight = labelHeight;

            GUI.color = menu.DisplaySettings.enumLabelColor;
            GUI.Label(new Rect(left, labelTop, width, labelHeight), GetLabel());

            GUI.color = menu.DisplaySettings.enumValueColor;
            // Names and values come back from Enum in the same value-sorted order, so the value
            // index also selects the right name for the button caption.
            if (GUI.Button(new Rect(left, valueTop, width, valueHeight), choiceStrings[currentValueIndex]))
            {
                CycleEnumValue(1);
                valueChanged = true;
            }

            GUI.color = menu.DisplaySettings.defaultColor;
        }

        return valueChanged;
    }

    private bool OnGUIBoolean(float top, float left, float width, float height)
    {
        GUIDebugMenu menu = GetParentMenu();
        bool valueChanged = false;
        bool oldValue = (bool)mDefinition.queryCurrentValue(this);
        GUI.color = menu.DisplaySettings.booleanToggleColor;
        // The toggle's caption shows the label and, on a second line, the value before this click
        // as TRUE or FALSE.
        bool newValue = GUI.Toggle(new Rect(left, top, width, height), oldValue, string.Format("{0}{1}{2}", GetLabel(), System.Environment.NewLine, oldValue ? "TRUE" : "FALSE"));
        GUI.color = menu.DisplaySettings.defaultColor;
        if (oldValue != newValue)
        {
            // For a bool, a changed toggle always means the opposite of the old value, so that
            // value is sent.
            OnChange(!oldValue);
            valueChanged = true;
        }
        return valueChanged;
    }

    private bool OnGUINumeric(float top, float left, float width, float height, TypeCode typeCode)
    {
        GUIDebugMenu menu = GetParentMenu();
        string formatString = null;
        bool valueChanged = false;

        // Picks how the value appears in the label: integer types, including Char, show as they
        // are, and floating and decimal types show two decimal places.
        switch (typeCode)
        {
            case TypeCode.Char:
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
                formatString = "{0}";
                break;
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                formatString = "{0:F2}";
                break;
        }

        if (null != formatString)
        {
            float labelHeight = height * 0.5f;
            float labelTop = top;
            float sliderTop = top + labelHeight;
            float sliderHeight = labelHeight;

            // Builds a second format string from the label, for example "Speed" with a float
            // becomes "Speed= {0:F2}", which then shows 3.5 as "Speed= 3.50".
            string labelFormatString = string.Format("{0}= {1}", GetLabel(), formatString);

            mSliderValue = NormalizeNumericValue(mDefinition.queryCurrentValue(this), mDefinition.minimumValue, mDefinition.maximumValue);

            GUI.color = menu.DisplaySettings.numericLabelColor;
            GUI.Label(new Rect(left, labelTop, width, labelHeight), string.Format(labelFormatString, GetCurrentValue()));

            GUI.color = menu.DisplaySettings.numericSliderColor;
            // The slider always works in [0, 1]; its width in pixels does not affect the value.
            float newValue = GUI.HorizontalSlider(new Rect(left, sliderTop, width, sliderHeight), (float)mSliderValue, 0.0f, 1.0f);

            GUI.color = menu.DisplaySettings.defaultColor;

            // Approximately filters out float noise, so redrawing the same position sends no
            // change.
            if (false == Mathf.Approximately((float)mSliderValue, newValue))
            {
                mSliderValue = newValue;
                // The new position is mapped back to a boxed T between the definition's minimum
                // and maximum before it is handed to the update callback.
                OnChange(DenormalizeNumericValue(mSliderValue, mDefinition.minimumValue, mDefinition.maximumValue));
                valueChanged = true;
            }
        }
        return valueChanged;
    }

    //  Normalizes a numeric value in [minimumValue..maximumValue] to [0..1].
    public static double NormalizeNumericValue(object currentValue, object minimumValue, object maximumValue)
    {
        double result = 0.0;

        // Branches on T, not on the boxed arguments, so current, minimum and maximum must all be
        // boxed as exactly T: unboxing to any other type throws InvalidCastException.
        TypeCode typeCode = Type.GetTypeCode(typeof(T));
        switch (typeCode)
        {
            case TypeCode.SByte:
                {
                    sbyte sbyteCurrentVal = (sbyte)currentValue;
                    sbyte sbyteMinVal = (sbyte)minimumValue;
                    sbyte sbyteMaxVal = (sbyte)maximumValue;

                    // An exact match with the minimum gives 0 and with the maximum gives 1. Any
                    // other value uses (current - min) / (max - min), which sbyte arithmetic
                    // computes in int before widening to double.
                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(sbyteCurrentVal - sbyteMinVal) / (double)(sbyteMaxVal - sbyteMinVal);
                }
                break;
            case TypeCode.Byte:
                {
                    byte byteCurrentVal = (byte)currentValue;
                    byte byteMinVal = (byte)minimumValue;
                    byte byteMaxVal = (byte)maximumValue;

                    // Byte values are promoted to int before subtracting, so current 5 with a
                    // range of 0 to 10 gives 5 / 10 = 0.5 without byte wrap-around.
                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(byteCurrentVal - byteMinVal) / (double)(byteMaxVal - byteMinVal);
                }
                break;
            case TypeCode.Char:
                {
                    char charCurrentVal = (char)currentValue;
                    char charMinVal = (char)minimumValue;
                    char charMaxVal = (char)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(charCurrentVal - charMinVal) / (double)(charMaxVal - charMinVal);
                }
                break;
            case TypeCode.Int16:
                {
                    short shortCurrentVal = (short)currentValue;
                    short shortMinVal = (short)minimumValue;
                    short shortMaxVal = (short)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(shortCurrentVal - shortMinVal) / (double)(shortMaxVal - shortMinVal);
                }
                break;
            case TypeCode.UInt16:
                {
                    ushort ushortCurrentVal = (ushort)currentValue;
                    ushort ushortMinVal = (ushort)minimumValue;
                    ushort ushortMaxVal = (ushort)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(ushortCurrentVal - ushortMinVal) / (double)(ushortMaxVal - ushortMinVal);
                }
                break;
            case TypeCode.Int32:
                {
                    int intCurrentVal = (int)currentValue;
                    int intMinVal = (int)minimumValue;
                    int intMaxVal = (int)maximumValue;

                    // For an int range of 0 to 10 holding 3, this gives 3 / 10 = 0.3.
                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(intCurrentVal - intMinVal) / (double)(intMaxVal - intMinVal);
                }
                break;
            case TypeCode.UInt32:
                {
                    uint uintCurrentVal = (uint)currentValue;
                    uint uintMinVal = (uint)minimumValue;
                    uint uintMaxVal = (uint)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(uintCurrentVal - uintMinVal) / (double)(uintMaxVal - uintMinVal);
                }
                break;
            case TypeCode.Int64:
                {
                    long longCurrentVal = (long)currentValue;
                    long longMinVal = (long)minimumValue;
                    long longMaxVal = (long)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(longCurrentVal - longMinVal) / (double)(longMaxVal - longMinVal);
                }
                break;
            case TypeCode.UInt64:
                {
                    ulong ulongCurrentVal = (ulong)currentValue;
                    ulong ulongMinVal = (ulong)minimumValue;
                    ulong ulongMaxVal = (ulong)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)(ulongCurrentVal - ulongMinVal) / (double)(ulongMaxVal - ulongMinVal);
                }
                break;
            case TypeCode.Single:
                {
                    float floatCurrentVal = (float)currentValue;
                    float floatMinVal = (float)minimumValue;
                    float floatMaxVal = (float)maximumValue;

                    // Float arithmetic is done in single precision and only the quotient is
                    // widened to double.
                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (floatCurrentVal - floatMinVal) / (floatMaxVal - floatMinVal);
                }
                break;
            case TypeCode.Double:
                {
                    double doubleCurrentVal = (double)currentValue;
                    double doubleMinVal = (double)minimumValue;
                    double doubleMaxVal = (double)maximumValue;

                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (doubleCurrentVal - doubleMinVal) / (doubleMaxVal - doubleMinVal);
                }
                break;
            case TypeCode.Decimal:
                {
                    decimal decimalCurrentVal = (decimal)currentValue;
                    decimal decimalMinVal = (decimal)minimumValue;
                    decimal decimalMaxVal = (decimal)maximumValue;

                    // The decimal quotient is computed in decimal and converted to double at the
                    // end.
                    result = (0 == (currentValue as IComparable).CompareTo(minimumValue))
                               ? 0.0
                               : (0 == (currentValue as IComparable).CompareTo(maximumValue))
                                       ? 1.0
                                       : (double)((decimalCurrentVal - decimalMinVal) / (decimalMaxVal - decimalMinVal));
                }
                break;
        }

        // Types outside the switch, and so non-numeric T, normalize to 0.
        return result;
    }

    //  Denormalizes a numeric value in [0..1] to [minimumValue..maximumValue].
    public static object DenormalizeNumericValue(double input, object minimumValue, object maximumValue)
    {
        // default(T) boxed is returned for types the switch does not handle.
        object result = default(T);
        // Slider ends within 0.0001 of 0 or 1 snap exactly to the minimum or maximum, so the
        // extremes can be reached despite float error.
        bool nearZero = 0.0001 >= input;
        bool nearOne = 0.9999 <= input;

        TypeCode typeCode = Type.GetTypeCode(typeof(T));
        switch (typeCode)
        {
            case TypeCode.SByte:
                {
                    sbyte sbyteTypedMinVal = (sbyte)minimumValue;
                    sbyte sbyteTypedMaxVal = (sbyte)maximumValue;
                    // Between the ends, min + input * (max - min) is computed in double and cast
                    // back to T, which truncates toward zero, so each result is boxed as T again.
                    result = (nearZero
                                ? sbyteTypedMinVal
                                : (nearOne
                                        ? sbyteTypedMaxVal
                                        : (sbyte)(sbyteTypedMinVal + input * (sbyteTypedMaxVal - sbyteTypedMinVal))));
                }
                break;
            case TypeCode.Byte:
                {
                    byte byteTypedMinVal = (byte)minimumValue;
                    byte byteTypedMaxVal = (byte)maximumValue;
                    // For a byte range of 10 to 20, input 0.5 gives 10 + 0.5 * 10 = 15.
                    result = (nearZero
                                ? byteTypedMinVal
                                : (nearOne
                                        ? byteTypedMaxVal
                                        : (byte)(byteTypedMinVal + input * (byteTypedMaxVal - byteTypedMinVal))));
                }
                break;
            case TypeCode.Char:
                {
                    char charTypedMinVal = (char)minimumValue;
                    char charTypedMaxVal = (char)maximumValue;
                    result = (nearZero
                                ? charTypedMinVal
                                : (nearOne
                                        ? charTypedMaxVal
                                        : (char)(charTypedMinVal + input * (charTypedMaxVal - charTypedMinVal))));
                }
                break;
            case TypeCode.Int16:
                {
                    short shortTypedMinVal = (short)minimumValue;
                    short shortTypedMaxVal = (short)maximumValue;
                    result = (nearZero
                                ? shortTypedMinVal
                                : (nearOne
                                        ? shortTypedMaxVal
                                        : (short)(shortTypedMinVal + input * (shortTypedMaxVal - shortTypedMinVal))));
                }
                break;
            case TypeCode.UInt16:
                {
                    ushort ushortTypedMinVal = (ushort)minimumValue;
                    ushort ushortTypedMaxVal = (ushort)maximumValue;
                    result = 
                        (nearZero
                                ? ushortTypedMinVal
                                : (nearOne
                                        ? ushortTypedMaxVal
                                        : (ushort)(ushortTypedMinVal + input * (ushortTypedMaxVal - ushortTypedMinVal))));
                }
                break;
            case TypeCode.Int32:
                {
                    int intTypedMinVal = (int)minimumValue;
                    int intTypedMaxVal = (int)maximumValue;
                    // For an int range of 0 to 10, input 0.37 gives 3.7, which the cast truncates
                    // to 3.
                    result = (nearZero
                                ? intTypedMinVal
                                : (nearOne
                                        ? intTypedMaxVal
                                        : (int)(intTypedMinVal + input * (intTypedMaxVal - intTypedMinVal))));
                }
                break;
            case TypeCode.UInt32:
                {
                    uint uintTypedMinVal = (uint)minimumValue;
                    uint uintTypedMaxVal = (uint)maximumValue;
                    result = (nearZero
                                ? uintTypedMinVal
                                : (nearOne
                                        ? uintTypedMaxVal
                                        : (uint)(uintTypedMinVal + input * (uintTypedMaxVal - uintTypedMinVal))));
                }
                break;
            case TypeCode.Int64:
                {
                    long longTypedMinVal = (long)minimumValue;
                    long longTypedMaxVal = (long)maximumValue;
                    result = (nearZero
                                ? longTypedMinVal
                                : (nearOne
                                        ? longTypedMaxVal
                                        : (long)(longTypedMinVal + input * (longTypedMaxVal - longTypedMinVal))));
                }
                break;
            case TypeCode.UInt64:
                {
                    ulong ulongTypedMinVal = (ulong)minimumValue;
                    ulong ulongTypedMaxVal = (ulong)maximumValue;
                    result = (nearZero
                                ? ulongTypedMinVal
                                : (nearOne
                                        ? ulongTypedMaxVal
                                        : (ulong)(ulongTypedMinVal + input * (ulongTypedMaxVal - ulongTypedMinVal))));
                }
                break;
            case TypeCode.Single:
                {
                    float floatTypedMinVal = (float)minimumValue;
                    float floatTypedMaxVal = (float)maximumValue;
                    // The float case casts the double result back to float, so the boxed value is
                    // a float that matches T.
                    result = (nearZero 
                                ? floatTypedMinVal 
                                : (nearOne 
                                        ? floatTypedMaxVal
                                        : (float)(floatTypedMinVal + input * (floatTypedMaxVal - floatTypedMinVal))));
                }
                break;
            case TypeCode.Double:
                {
                    double doubleTypedMinVal = (double)minimumValue;
                    double doubleTypedMaxVal = (double)maximumValue;
                    // Double does not snap at the ends; the formula alone gives the result, for
                    // example input 0.25 over 0 to 8 gives 2.
                    double doubleResult = doubleTypedMinVal + input * (doubleTypedMaxVal - doubleTypedMinVal);

                    result = doubleResult;
                }
                break;
            case TypeCode.Decimal:
                {
                    // The slider value is converted to decimal first, so the interpolation runs
                    // entirely in decimal, also without snapping.
                    decimal decimalInput = (decimal)input;
                    decimal decimalTypedMinVal = (decimal)minimumValue;
                    decimal decimalTypedMaxVal = (decimal)maximumValue;
                    decimal decimalResult = decimalTypedMinVal + decimalInput * (decimalTypedMaxVal - decimalTypedMinVal);

                    result = decimalResult;
                }
                break;
        }

        // The caller passes this boxed value straight to OnChange.
        return result;
    }
}
