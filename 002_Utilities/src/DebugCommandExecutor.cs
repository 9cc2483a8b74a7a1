/*
 * Parses a debug command such as 'MyAsm:Game.Cheats.Give, 5;' and calls the named public static
 * method through reflection. Execute drives the work: StringToArgs checks the terminator and
 * splits the text into a method path and argument strings, GetTypeFromString resolves the type,
 * and ParseArgsWithParameters converts each argument to its parameter type through ParseParameter.
 * ParseParameter calls the type's static Parse(string), or string.Copy for string parameters,
 * after a one-time priming pass tracked by a static flag. Failures are logged as warnings rather
 * than thrown.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// A class to take in a string, and dynamically call methods based on type name and argument specification
/// string format:
/// DebugCommandExecutor.Execute('AssemblyName:Some.Namespace.MyClass.MyStaticMethodName, arg1, arg2, .. , argN;');
/// NOTE: 'comma' (,) is reserved as an argument separator character
/// NOTE: 'semicolon' (;) is reserved as the command termination character
/// </summary>
public class DebugCommandExecutor
{
	#region private constant members
	private const char kCommandTerminatorChar = ';';
	/// <summary>
	/// Only trimmed from the ends of whitespace-split pieces, so '1,2' written without a space
	/// stays one argument.
	/// </summary>
	private const char kCommandArgsSeparatorChar = ',';

	private const char kTypesMethodSeparator = '.';
	private const char kAssemblyNameSeparator = ':';

	private const string kValueParseMethodName = "Parse";
	private const string kStringValueParseMethodName = "Copy";
    private const string kStringTypeName = "System.String";
	#endregion // private constant members

	/// <summary>
	/// Set as soon as priming starts, even if priming then throws, so the priming block runs only
	/// once.
	/// </summary>
	private static bool x_parseMethodsPrimed = false;
	


    /// <param name="executeString">a properly formatted command string to dynamically execute, or null</param>
    /// <remarks>If (null == executeString) no command will be executed</remarks>
    /// <remarks>Ex: MyClass.MyStaticMethodName(5, 2.0f); => '<namespace>.MyClass.MyStaticMethodName, 5, 2.0f;'</remarks>
    public static bool CommandStringTerminated(string executeString)
    {
		// True only when the last character is the terminator: 'A.M;' has length 4 and its last
		// ';' at index 3, so it passes, while 'A.M;x' fails.
		return (!string.IsNullOrEmpty(executeString) &&
			((executeString.Length - 1) == executeString.LastIndexOf(kCommandTerminatorChar)));
    }

	/// <param name="executeString">a properly formatted command string to dynamically execute, or null</param>
	/// <param name="resultCode">A reference to an integer that will be modified to indicate success (0), or failure (!= 0)</param>
	/// <returns>The object returned by the underlying method that was innvoked, or null</returns>
	/// <remarks>If (null == executeString), resultCode will be set to -1</remarks>
	public static object	Execute(string executeString, out int resultCode)
	{
		object					result		=	null;
		// Stays -1 unless the target method is invoked without throwing; every failure path below
		// only logs.
		resultCode									=	-1;

		string[]				args			=	!string.IsNullOrEmpty(executeString) ?
														StringToArgs(executeString) : null;

		if ((null != args) && (0 < args.Length))
		{
			char[]					methodSeps	=	{ kTypesMethodSeparator };
			// For 'MyAsm:Game.Tools.Cheats.Give' this gives ['MyAsm:Game', 'Tools', 'Cheats',
			// 'Give'], so the type is 'Game.Tools.Cheats, MyAsm' and the method is 'Give'.
			string[]				namedMethod	=	args[0].Split(methodSeps);
			
			System.Type				objType		=	null;
			string					methodName	=	string.Empty;
			MethodInfo 				mInfo		=	null;

			string					typeName	=	"<unknown>";
			string					assemblyName=	string.Empty;

			if (null != namedMethod)
			{
				if (0 < namedMethod.Length)
				{
					string[]		assemblyParts	=	namedMethod[0].Split(new char[] { kAssemblyNameSeparator });
					// Only exactly one colon counts; with none or several, the piece is kept
					// unchanged and the type is looked up without an assembly name.
					if ((null != assemblyParts) && (2 == assemblyParts.Length))
					{
						assemblyName				=	assemblyParts[0];
						namedMethod[0]				=	assemblyParts[1];
					}
				}

				if (2 <= namedMethod.Length)
				{
					typeName							=	namedMethod[0];
					// Joins every piece except the last, which is the method name; a path with one
					// piece has no type and fails below.
					for (int i = 1; i < (namedMethod.Length - 1); i++)
					{
						typeName						=	string.Format("{0}.{1}", typeName, namedMethod[i]);
					}

					if (!string.IsNullOrEmpty(assemblyName))
					{
						// The ', MyAsm' suffix makes an assembly-qualified name, which lets
						// Type.GetType look beyond the calling assembly and mscorlib.
						typeName						=	string.Format("{0}, {1}", typeName, assemblyName);
					}

					objType 							=	GetTypeFromString(typeName);
					methodName 							=	namedMethod[namedMethod.Length - 1];
				}
			}

			if ((null != objType) && (!string.IsNullOrEmpty(methodName)))
			{
				// Looked up by name among public methods; the null target passed to Invoke below
				// means only static methods can run.
				mInfo 										=	objType.GetMethod(methodName);

				if (null != mInfo)
				{
					ParameterInfo[] 		pInfos 			= 	mInfo.GetParameters();

					int						parameterCount	=	(null != pInfos) ? pInfos.Length : 0;
					int						argCount		=	(null != args ) ? (args.Length - 1) : 0;

					// args[0] is the method path, so the argument count is one less than the array
					// length.
					if (parameterCount == argCount)
					{
						string[]				argsOnly		=	(0 < argCount) ?
																		new string[argCount] : null;
						if (null != argsOnly)
						{
							Array.Copy(args, 1, argsOnly, 0, (args.Length - 1));
						}

						object[] 				objParameters	=	(0 < argCount) ?
																		ParseArgsWithParameters(pInfos, argsOnly) :
																		null;

						// Null parameters with arguments means a conversion failed; with zero
						// arguments null is the empty argument list Invoke expects.
						if ((null != objParameters) || (0 == argCount))
						{
							try
							{
								// Exceptions from the invoked method arrive here wrapped by
								// reflection and are logged, leaving resultCode at -1.
								result 				= mInfo.Invoke(null, objParameters);
								resultCode			=	0;
							}
							catch (Exception e)
							{
								Debug.LogWarning(
									string.Format("{0} exception while invoking method {1}.{2}",
									              e.ToString(), objType.ToString(), methodName));
							}
						}
						else
						{
							Debug.LogWarning
								(
									string.Format
										(
											"error invoking method {0}.{1} [parsedArgs= '{2}', argsCount= '{3}']",
											objType.ToString(),
											methodName,
											(null == objParameters) ? "null" : objParameters.ToString(),
											argCount
										)
								);
						}
					}
					else
					{
						Debug.LogWarning(string.Format("incorrect number of parameters passed to method {0}.{1} ({2} != {3})",
						               objType.ToString(), methodName, parameterCount, argCount));
					}
				}
				else
				{
					Debug.LogWarning(string.Format("method {0}.{1} not found!", typeName, methodName));
				}
			}
			else
			{
				Debug.LogWarning(string.Format("caller type '{0}' for method '{1}' not found!", typeName, methodName));
			}
		}
		
		return result;
	}

	// splits the input string into space-seperated arguments, and strips the trailing terminator character, if any
	private static string[] StringToArgs(string executeString)
	{
		string[]			parsedArgs 			= null;

		if (CommandStringTerminated(executeString))
		{
			char[] 				trimChars 			= {kCommandTerminatorChar};
			// Removes every trailing terminator, so 'A.M;;' yields 'A.M'.
			string				validString			=	executeString.TrimEnd(trimChars);
			// Whitespace, not the comma, separates pieces here; the lookahead allows a split only
			// where its double-quote pattern matches, and quote characters stay in the resulting
			// strings.
			Regex				regex				=	new Regex(@"\s+(?=(?:[^""]*""[^""]*[""^\s]*"")*(?![^""]*""))");

			parsedArgs										=	regex.Split(validString);

			if (null != parsedArgs)
			{
				List<string>	args													=	new List<string>();
				for (int i = 0; i < parsedArgs.Length; i++)
				{
					// 'Give,' becomes 'Give'; pieces left empty, such as a lone ',', are dropped
					// and add no argument.
					string	arg														=	parsedArgs[i].
																							TrimStart(kCommandArgsSeparatorChar).
																							TrimEnd(kCommandArgsSeparatorChar);
					if (!string.IsNullOrEmpty(arg))
						args.Add(arg);
				}

				parsedArgs														=	args.ToArray();
			}
		}

		return parsedArgs;
	}



    /// <summary>
    /// get the System.Type for the provided string
    /// </summary>
	private static System.Type GetTypeFromString(string typeString)
	{
		// Does not throw on a miss (second argument) and ignores case (third), returning null when
		// no type matches.
		System.Type 		parsedType 			= System.Type.GetType(typeString, false, true);

        if (null == parsedType)
		{
			Debug.LogWarning
			(
				string.Format
				(
					"DebugCommandExecutor: unable to determine Type for '{0}'",
					typeString
				)
			);
		}

        return parsedType;
	}

	private static object[]	ParseArgsWithParameters(
										ParameterInfo[] 	parameters, 
										string[] 			args
									)
	{
		object[]	parsedArgs	= new object[args.Length];

		for (int argIndex = 0; argIndex < args.Length; argIndex++)
		{
			// Execute has already checked that the argument and parameter counts match, so each
			// index has a parameter.
			if(false == ParseParameter(parameters[argIndex].ParameterType, args[argIndex], out parsedArgs[argIndex]))
			{
				// A single unparsable argument discards them all, which Execute reports as an
				// invocation error.
				parsedArgs												=	null;
				break;
			}
		}

		return parsedArgs;
	}

	private static string GetParseMethodNameForType(System.Type theType)
	{
		// Type.ToString yields the full name, so this compares against 'System.String'; string has
		// no Parse, so string.Copy converts the text by returning it as is.
		string			methodForType	=	string.Equals(
												kStringTypeName,
												theType.ToString(),
												System.StringComparison.OrdinalIgnoreCase) ? kStringValueParseMethodName : kValueParseMethodName;

		return methodForType;
	}

	private static bool	ParseParameter(System.Type parameterType, string parseText, out object result)
	{
		if (false == x_parseMethodsPrimed)
		{
			x_parseMethodsPrimed						=	true;

			// Workaround to AOT issue: http://forum.unity3d.com/threads/finally-got-generics-working-on-ios-aot-problem.61565/#post-2794235

			try
			{
				// String.Copy() seems to be what I want. (brutal!) check out:
				//	http://support.microsoft.com/kb/308298

				string.Copy(string.Empty);
				bool.Parse("true");
				// dummyEnum exists only to give Enum.Parse a concrete type here.
				System.Enum.Parse(typeof(dummyEnum), "a");

				SByte.Parse("0");
				Byte.Parse("0");
				Char.Parse("0");
				Int16.Parse("0"); 
				UInt16.Parse("0");
				Int32.Parse("0");
				UInt32.Parse("0");
				Int64.Parse("0");
				UInt64.Parse("0");
				Single.Parse("0");
				Double.Parse("0");
				Decimal.Parse("0");

				string.Copy(string.Empty);
				bool.Parse("true");
				Char.Parse("0");
				Byte.Parse("0");
				Int16.Parse("0");
				UInt16.Parse("0");
				Int32.Parse("0");
				UInt32.Parse("0");
				Int64.Parse("0");
				UInt64.Parse("0");
				Single.Parse("0");
				Double.Parse("0");
			}
			catch (Exception e)
			{
				Debug.LogWarning(string.Format
				(
					"ParseParameter() threw {0} exception while priming symbols for future reflection [il2cpp]",
					e.ToString()
				));
			}
		}

		bool						success			=	false;

		string						methodName		=	GetParseMethodNameForType(parameterType);

        System.Type[]							types			=	{ typeof(string) };
        // Asking for a single string parameter picks Parse(string) over overloads such as
        // Parse(string, IFormatProvider); null when the type has no such method.
        System.Reflection.MethodInfo			method			=	parameterType.GetMethod(methodName, types);

		result										=	null;

		if (null != method)
		{
			ParameterInfo[] 		pInfo			=	method.GetParameters();

			bool					typeMatch		=	(pInfo != null) &&
														(pInfo.Length == 1) &&
                                                        string.Equals(
															kStringTypeName,
                                                            pInfo[0].ParameterType.ToString(),
															System.StringComparison.OrdinalIgnoreCase);

			if (typeMatch)
			{
				string[]			parameters		=	{ parseText };
				// Numbers are read with a point, whatever the machine's locale (a comma separates arguments).
				System.Globalization.CultureInfo	culture	=	System.Threading.Thread.CurrentThread.CurrentCulture;
				try
				{
					System.Threading.Thread.CurrentThread.CurrentCulture	=	System.Globalization.CultureInfo.InvariantCulture;
					// For an int parameter, Int32.Parse("5") returns a boxed 5; text such as "abc"
					// throws, which is caught below and leaves success false.
					result							=	method.Invoke(null, parameters);
					success							=	true;
				}
				catch (Exception e)
				{
					Debug.LogWarning(
						string.Format("{0} exception while invoking type-parsing method {1}.{2}({3})",
						              e.ToString(),
						              pInfo[0].ParameterType.ToString(), methodName, parseText));
				}
				finally
				{
					// Runs whether the parse succeeded or threw, so the caller's culture is
					// restored.
					System.Threading.Thread.CurrentThread.CurrentCulture	=	culture;
				}
			}
			else
			{
				Debug.LogWarning
				(
					string.Format
					(
						"ParseParameter() failed for type: '{0}', method name: '{1}', parameter count: '{2}', type match: '{3}'",
						parameterType.ToString(),
						methodName,
						(null == pInfo) ? -1 : pInfo.Length,
						typeMatch.ToString()
					)
				);
			}
		}
		else
		{
			// Every public method name of System.String is then logged, one warning each.
			MethodInfo[]			methods			=	typeof(string).GetMethods();
			Debug.LogWarning
			(
				string.Format
				(
					"ParseParameter() failed for type: '{0}', method name: '{1}'",
					parameterType.ToString(),
					methodName
				)
			);

			foreach (MethodInfo m in methods)
			{
				Debug.LogWarning(
					string.Format("found System.String.{0}...", m.Name));
			}
		}

		return success;
	}

	#region dummy type for ParseParameter() le sigh.
	private enum dummyEnum
	{
		a,
		b,
		c
	}
	#endregion
}
