// Stand-in host helper for Unity's UI (no Unity counterpart): lets the host program and tests act on the UI as a
// player would (click a button, drag a scrollbar, type into an input field, set a toggle), read what is on screen, and drive IMGUI
// controls. Objects are searched in hierarchy order among active objects and enabled components.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class UIHost
    {
        // Clicks the first interactable Button (or other clickable Selectable, e.g. a Toggle) whose GameObject name,
        // else whose child Text, matches, as a mouse click does: pointer enter and pointer down (selects it) with the
        // left mouse button down for one frame, then, if it is still there to take it, the click as the button is
        // released. A parent CanvasGroup with blocksRaycasts off keeps the pointer from reaching it.
        public static bool ClickButton(string nameOrLabel)
        {
            Selectable target = Find(InScene<Selectable>().FindAll(s => s is IPointerClickHandler && s.IsInteractable() && Reachable(s)), nameOrLabel);
            if (target == null)
            {
                return false;
            }
            if (PressOn(target))
            {
                ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            }
            return true;
        }

        // Drags the handle of the first interactable Scrollbar whose GameObject name matches to that value, as the
        // mouse does: pressed on it for one frame, then the value set, which sends onValueChanged.
        public static bool DragScrollbar(string name, float value)
        {
            Scrollbar target = Find(InScene<Scrollbar>().FindAll(s => s.IsInteractable() && Reachable(s)), name);
            if (target == null)
            {
                return false;
            }
            if (PressOn(target))
            {
                target.value = value;
            }
            return true;
        }

        // Pointer enter and down on the target with the left mouse button down, then that frame is run; true if the
        // target is still active, interactable and reachable after it.
        static bool PressOn(Selectable target)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerDownHandler);
            EngineHost.TapKey(KeyCode.Mouse0);
            EngineHost.Step();
            return target != null && target.IsActive() && target.IsInteractable() && Reachable(target);
        }

        public static bool SetToggle(string nameOrLabel, bool isOn)
        {
            Toggle toggle = Find(InScene<Toggle>().FindAll(t => t.IsInteractable()), nameOrLabel);
            if (toggle == null)
            {
                return false;
            }
            toggle.isOn = isOn;
            return true;
        }

        // nameOrIndex: the input field's GameObject name, or its index among the active input fields.
        public static bool SetInputText(string nameOrIndex, string text)
        {
            InputField field = FindInput(nameOrIndex);
            if (field == null)
            {
                return false;
            }
            field.text = text;
            return true;
        }

        // Focuses the field (as clicking into it does) and taps Return: at the next frame the field ends its edit and
        // raises onEndEdit, with Return down as the game's handlers expect.
        public static bool SubmitInput(string nameOrIndex)
        {
            InputField field = FindInput(nameOrIndex);
            if (field == null)
            {
                return false;
            }
            if (!field.isFocused)
            {
                field.ActivateInputFieldNow();
            }
            EngineHost.TapKey(KeyCode.Return);
            return field.isFocused;
        }

        // The non-empty texts of the visible Texts (active, enabled, not faded to zero alpha), then the texts of the
        // last IMGUI pass's controls.
        public static List<string> ScreenTexts()
        {
            List<string> texts = new List<string>();
            foreach (Text text in InScene<Text>())
            {
                if (!string.IsNullOrEmpty(text.text) && Visible(text))
                {
                    texts.Add(text.text);
                }
            }
            foreach (GUIControl control in GUI.LastControls)
            {
                if (!string.IsNullOrEmpty(control.Text))
                {
                    texts.Add(control.Text);
                }
            }
            return texts;
        }

        public static IReadOnlyList<GUIControl> LastGUIControls()
        {
            return GUI.LastControls;
        }

        // IMGUI input for the next OnGUI pass; each returns true if the last pass drew a control it matches. A label
        // matches a control whose text (or the Label drawn just before it) contains it as whole words, the first in
        // drawing order; an index is a position in LastGUIControls().
        public static bool ClickGUI(string label) { return Queue(label, -1, null, GUIControlKind.Button, GUIControlKind.Toggle); }
        public static bool ClickGUI(int index) { return Queue(null, index, null, GUIControlKind.Button, GUIControlKind.Toggle); }
        public static bool SetGUIText(string label, string text) { return Queue(label, -1, text, GUIControlKind.TextField); }
        public static bool SetGUIText(int index, string text) { return Queue(null, index, text, GUIControlKind.TextField); }
        public static bool SetGUISlider(string label, float value) { return Queue(label, -1, value, GUIControlKind.Slider); }
        public static bool SetGUISlider(int index, float value) { return Queue(null, index, value, GUIControlKind.Slider); }
        public static bool SetGUIToggle(string label, bool isOn) { return Queue(label, -1, isOn, GUIControlKind.Toggle); }
        public static bool SetGUIToggle(int index, bool isOn) { return Queue(null, index, isOn, GUIControlKind.Toggle); }

        static bool Queue(string label, int index, object value, params GUIControlKind[] kinds)
        {
            return GUI.Queue(new GUIRequest { Label = label, Index = index, Value = value, Kinds = kinds });
        }

        static InputField FindInput(string nameOrIndex)
        {
            List<InputField> fields = InScene<InputField>();
            int index;
            if (int.TryParse(nameOrIndex, out index))
            {
                return index >= 0 && index < fields.Count ? fields[index] : null;
            }
            return fields.Find(f => Same(f.gameObject.name, nameOrIndex));
        }

        static T Find<T>(List<T> candidates, string nameOrLabel) where T : Component
        {
            T byName = candidates.Find(c => Same(c.gameObject.name, nameOrLabel));
            if (byName != null)
            {
                return byName;
            }
            return candidates.Find(c =>
            {
                Text label = c.GetComponentInChildren<Text>();
                return label != null && Same(label.text, nameOrLabel);
            });
        }

        static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static bool Reachable(Component component)
        {
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        static bool Visible(Graphic graphic)
        {
            float alpha = graphic.color.a * (graphic.canvasRenderer != null ? graphic.canvasRenderer.GetAlpha() : 1f);
            for (Transform t = graphic.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled)
                    {
                        alpha *= group.alpha;
                    }
                }
            }
            return alpha > 0f;
        }

        // Components of type T on active objects (enabled ones, for behaviours), in hierarchy order.
        static List<T> InScene<T>() where T : Component
        {
            List<Transform> roots = new List<Transform>();
            foreach (T component in Object.FindObjectsOfType<T>())
            {
                Transform root = component.transform.root;
                if (!roots.Contains(root))
                {
                    roots.Add(root);
                }
            }
            List<T> found = new List<T>();
            foreach (Transform root in roots)
            {
                Collect(root, found);
            }
            return found;
        }

        static void Collect<T>(Transform t, List<T> found) where T : Component
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (T component in t.GetComponents<T>())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour == null || behaviour.enabled)
                {
                    found.Add(component);
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), found);
            }
        }
    }
}
