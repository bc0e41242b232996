// The host's part of a run: what the task scheduler does before and after a task, and no more.
// It starts the CAD session, creates the task class by name, hands it the session, calls the
// named setters, then runs the named method(s) on the document and prints what they return.
//
//   example <class> <method>[+<method>...] <document> [<setter or field>=<value> ...]
//
// A setter with several parameters takes its values ','-separated; a string[] value is
// ';'-separated and handed on with 50 entries, as the scheduler hands token lists. A class
// without SetSolidWorks (clsApplication, JournalErrors) works on the active document, so the
// document is opened first. Method parameters are filled by name from the pairs, else the session,
// the document and the error string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualBasic;
using SolidWorks.Interop.sldworks;

static class Program
{
    const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static object Value(string text, Type type)
    {
        if (type.IsByRef) type = type.GetElementType();
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(string[]))
        {
            List<string> values = text.Split(';').ToList();
            while (values.Count < 50) values.Add("");
            return values.ToArray();
        }
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // Of a method's overloads (JournalErrors.ErrorToJournal), the one that the pairs fill best.
    static MethodInfo Method(Type type, string name, Dictionary<string, string> pairs)
    {
        return type.GetMethods(flags).Where(m => m.Name == name)
            .OrderBy(m => m.GetParameters().Count(p => !pairs.ContainsKey(p.Name))).ThenByDescending(m => m.GetParameters().Length).First();
    }

    static int Main(string[] args)
    {
        // "example platform <settings>" serves the platform stand-in (stubs/Platform.cs) until stopped.
        if (args.Length == 2 && args[0] == "platform")
        {
            new Platform.PlatformServer(args[1]).Serve();
            return 0;
        }
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: example <class> <method>[+<method>...] <document> [<setter or field>=<value> ...]");
            return 2;
        }
        string document = Path.GetFullPath(args[2]);
        Dictionary<string, string> pairs = args.Skip(3).ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1));
        Type type = typeof(swBackOfficeTask.modMainClassMod).Assembly.GetType("swBackOfficeTask." + args[0], true);
        object task = type.IsAbstract ? null : Activator.CreateInstance(type, true);
        SldWorks swApp = (SldWorks)Interaction.CreateObject("SldWorks.Application");

        MethodInfo setSolidWorks = type.GetMethod("SetSolidWorks");
        if (setSolidWorks != null)
        {
            setSolidWorks.Invoke(task, new object[] { swApp });
        }
        else
        {
            int errors = 0, warnings = 0;
            swApp.OpenDoc6(document, new Dictionary<string, int> { { ".sldprt", 1 }, { ".sldasm", 2 }, { ".slddrw", 3 } }[Path.GetExtension(document).ToLowerInvariant()], 1, "", ref errors, ref warnings);
        }

        foreach (KeyValuePair<string, string> pair in pairs)
        {
            MethodInfo setter = type.GetMethods(flags).FirstOrDefault(m => m.Name == pair.Key || m.Name == "set_" + pair.Key);
            FieldInfo field = type.GetField(pair.Key, flags);
            if (setter != null)
            {
                ParameterInfo[] parameters = setter.GetParameters();
                string[] texts = parameters.Length > 1 ? pair.Value.Split(',') : new[] { pair.Value };
                setter.Invoke(task, parameters.Select((p, i) => Value(texts[i], p.ParameterType)).ToArray());
            }
            else if (field != null)
            {
                field.SetValue(task, Value(pair.Value, field.FieldType));
            }
            else if (!args[1].Split('+').Any(m => Method(type, m, pairs).GetParameters().Any(p => p.Name == pair.Key)))
            {
                throw new ArgumentException(args[0] + " has no setter, field or parameter " + pair.Key);
            }
        }

        foreach (string name in args[1].Split('+'))
        {
            MethodInfo method = Method(type, name, pairs);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (pairs.ContainsKey(parameters[i].Name)) values[i] = Value(pairs[parameters[i].Name], parameterType);
                else if (typeof(ISldWorks).IsAssignableFrom(parameterType)) values[i] = swApp;
                else if (parameterType == typeof(string) && !parameters[i].ParameterType.IsByRef) values[i] = document;
                else if (parameterType == typeof(string)) values[i] = "";
            }
            object result = method.Invoke(task, values);
            Console.WriteLine(name + " returned " + result);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef) Console.WriteLine("  " + parameters[i].Name + " = " + values[i]);
            }
        }
        return 0;
    }
}
