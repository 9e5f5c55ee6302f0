using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace GalriVo.Utility.Tools
{
	// The GM command bus: the [GmMethod] methods of registered objects, run by name (any case) with string parameters.
	public static class GMTool
	{
		private class Command
		{
			public object target;
			public MethodInfo method;
		}

		private const BindingFlags CommandMethods = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		private static Dictionary<string, Command> m_Commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

		public static void RegisterClass(Type type, object instance)
		{
			foreach (MethodInfo method in type.GetMethods(CommandMethods))
			{
				foreach (GmMethodAttribute attribute in method.GetCustomAttributes(typeof(GmMethodAttribute), true))
				{
					Command command = new Command();
					command.target = instance;
					command.method = method;
					m_Commands[attribute.Name] = command;
				}
			}
		}

		// Removes the commands of that class that this instance registered (not those a later instance took over).
		public static void UnregisterClass(Type type, object instance)
		{
			foreach (MethodInfo method in type.GetMethods(CommandMethods))
			{
				foreach (GmMethodAttribute attribute in method.GetCustomAttributes(typeof(GmMethodAttribute), true))
				{
					Command command;
					if (m_Commands.TryGetValue(attribute.Name, out command) && command.target == instance)
					{
						m_Commands.Remove(attribute.Name);
					}
				}
			}
		}

		public static void HandleSingleCommand(string command, params string[] parameters)
		{
			HandleSingleCommandAndReturnResult(command, parameters);
		}

		// Runs the command; without parameters, command may be a whole line "name arg1 arg2 ...".
		public static bool HandleSingleCommandAndReturnResult(string command, params string[] parameters)
		{
			if (parameters == null || parameters.Length == 0)
			{
				string[] words = command.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					return false;
				}
				command = words[0];
				parameters = new string[words.Length - 1];
				Array.Copy(words, 1, parameters, 0, parameters.Length);
			}

			Command found;
			if (!m_Commands.TryGetValue(command, out found))
			{
				DebugUtils.LogWarning("GMTool: no command " + command);
				return false;
			}

			try
			{
				return (bool)found.method.Invoke(found.target, new object[] { parameters });
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
