using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using JalvaNor.Penguin.UI.Views;

namespace AppHost
{
    /// <summary>
    /// What the app's code takes from an object, read from its compiled methods: the T of each GetComponent&lt;T&gt;,
    /// GetComponentInChildren&lt;T&gt; or GetPrefabObject&lt;T&gt; call (XmlDocument for a text it parses as XML), keyed by the serialized field whose value the
    /// call starts from (also through a local that holds it), or by the type that makes the call on itself.
    /// This is what an authored prefab holds for that field, so the host's placeholders carry it.
    /// </summary>
    public static class CodeAsks
    {
        private static readonly string[] Getters = { "GetComponent", "GetComponentInChildren", "GetComponentInParent", "GetPrefabObject", "GetMeta" };
        private static readonly Dictionary<short, OpCode> Codes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        private static readonly Dictionary<string, List<Type>> Asked = new Dictionary<string, List<Type>>();
        private static readonly List<(string callee, string field)> Passed = new List<(string, string)>();
        private static readonly List<(string stored, string from)> Stored = new List<(string, string)>();
        private static readonly string[] OtherObject = { "GetChild", "Find", "get_parent", "get_root" };

        static CodeAsks()
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type type in typeof(View).Assembly.GetTypes())
            {
                Type owner = type;
                while (owner.IsNested && owner.Name.StartsWith("<")) owner = owner.DeclaringType;
                foreach (MethodBase method in type.GetMethods(all).Cast<MethodBase>().Concat(type.GetConstructors(all)))
                    Scan(method, owner);
            }
            // What the code asks of a field set from another one (an instance of a prefab, say), it asks of that one.
            foreach (var (stored, from) in Stored)
                foreach (Type type in Get(stored).ToList())
                    if (!(Asked.TryGetValue(from, out List<Type> types) ? types : Asked[from] = new List<Type>()).Contains(type)) Asked[from].Add(type);
            // What a method asks of its parameter, it asks of the field passed to it.
            var byCallee = Asked.Where(a => a.Key.Contains("#")).GroupBy(a => a.Key.Substring(0, a.Key.IndexOf('#'))).ToDictionary(g => g.Key, g => g.SelectMany(a => a.Value).ToList());
            foreach (var (callee, field) in Passed)
                if (byCallee.TryGetValue(callee, out List<Type> asked))
                    foreach (Type type in asked)
                        if (!(Asked.TryGetValue(field, out List<Type> types) ? types : Asked[field] = new List<Type>()).Contains(type)) Asked[field].Add(type);
        }

        private static readonly Dictionary<MethodBase, string> Keys = new Dictionary<MethodBase, string>();

        private static string Key(MethodBase method) => Keys.TryGetValue(method, out string key) ? key
            : Keys[method] = method.DeclaringType?.FullName + "::" + method.Name + "(" + string.Join(",", method.GetParameters().Select(p => p.ParameterType.Name)) + ")";

        public static List<Type> Of(FieldInfo field) => Get(field.DeclaringType.FullName + "." + field.Name);

        public static List<Type> Of(Type self) => Get(self.FullName);

        private static List<Type> Get(string key) => Asked.TryGetValue(key, out List<Type> types) ? types : new List<Type>();

        private static void Scan(MethodBase method, Type owner)
        {
            byte[] il;
            try { il = method.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { return; }
            if (il == null) return;
            string start = null, second = null; // where the value in hand came from; the first argument loaded beside it
            bool self = false;
            var locals = new Dictionary<int, string>();
            for (int i = 0; i < il.Length;)
            {
                short value = il[i++];
                if (value == 0xFE) value = unchecked((short)(0xFE00 | il[i++]));
                OpCode op = Codes[value];
                int size = op.OperandType == OperandType.InlineNone ? 0
                    : op.OperandType == OperandType.ShortInlineBrTarget || op.OperandType == OperandType.ShortInlineI || op.OperandType == OperandType.ShortInlineVar ? 1
                    : op.OperandType == OperandType.InlineVar ? 2
                    : op.OperandType == OperandType.InlineI8 || op.OperandType == OperandType.InlineR ? 8
                    : op.OperandType == OperandType.InlineSwitch ? 4 + 4 * BitConverter.ToInt32(il, i) : 4;
                int operand = size == 1 ? il[i] : size == 2 ? BitConverter.ToUInt16(il, i) : size == 4 ? BitConverter.ToInt32(il, i) : 0;
                i += size;
                string name = op.Name;
                bool wasSelf = self;
                self = op == OpCodes.Ldarg_0 && !method.IsStatic;
                if (op == OpCodes.Ldfld)
                {
                    FieldInfo field = Resolve(() => method.Module.ResolveField(operand, Generic(method.DeclaringType), null));
                    self = wasSelf && field != null && field.Name == "<>4__this";
                    // A field of this (again) is an argument beside the first; a field of the object in hand goes on from that object.
                    if (second != null && !wasSelf && field != null && !field.Name.StartsWith("<") && !field.DeclaringType.Name.StartsWith("<"))
                        second = field.DeclaringType.FullName + "." + field.Name;
                    else if ((start == null || !wasSelf) && field != null && !field.Name.StartsWith("<") && !field.DeclaringType.Name.StartsWith("<"))
                        start = field.DeclaringType.FullName + "." + field.Name;
                    else if (field != null && !field.Name.StartsWith("<") && !field.DeclaringType.Name.StartsWith("<"))
                        second = second ?? field.DeclaringType.FullName + "." + field.Name;
                    else if (field != null && field.DeclaringType.Name.StartsWith("<") && locals.TryGetValue(field.MetadataToken, out string shared)) // a local that a lambda shares
                    {
                        if (start == null) start = shared; else second = second ?? shared;
                    }
                }
                else if (op == OpCodes.Call || op == OpCodes.Callvirt)
                {
                    MethodInfo called = Resolve(() => method.Module.ResolveMethod(operand, Generic(method.DeclaringType), null)) as MethodInfo;
                    bool getter = called != null && called.IsGenericMethod && Getters.Contains(called.Name) && !called.ContainsGenericParameters;
                    if (getter || called != null && called.DeclaringType == typeof(XmlDocument) && called.Name == "LoadXml")
                    {
                        string key = called.Name == "GetMeta" ? owner.FullName : start ?? (called.Name == "GetPrefabObject" || wasSelf ? owner.FullName : null);
                        if (key != null)
                        {
                            if (!Asked.TryGetValue(key, out List<Type> types)) Asked[key] = types = new List<Type>();
                            Type asked = getter ? called.GetGenericArguments()[0] : typeof(XmlDocument);
                            if (!types.Contains(asked)) types.Add(asked);
                        }
                        // What the code then asks of the app component it got, an object holding that component carries.
                        start = getter && called.GetGenericArguments()[0].Assembly == typeof(View).Assembly ? called.GetGenericArguments()[0].FullName : null;
                    }
                    else if ((start != null ? !wasSelf : wasSelf) && BackingField(called) is FieldInfo backing)
                    {
                        // A property that returns a field: the call goes on from that field (of the value loaded last).
                        if (second != null) second = backing.DeclaringType.FullName + "." + backing.Name;
                        else start = backing.DeclaringType.FullName + "." + backing.Name;
                    }
                    else if (start != null && wasSelf && BackingField(called) is FieldInfo besides)
                    {
                        second = second ?? besides.DeclaringType.FullName + "." + besides.Name;
                    }
                    else if (second != null && InstanceOfArgument(called))
                    {
                        start = second; // a method of the app that returns an instance of what it is given
                    }
                    else if (called != null && start != null && called.DeclaringType?.Assembly == typeof(View).Assembly && !start.Contains("#"))
                    {
                        Passed.Add((Key(called), start));
                        // What a method that makes an object (Object.Instantiate) returns is that new object, not the one in hand.
                        if (Instantiates(called)) start = null;
                    }
                    if (called != null && OtherObject.Contains(called.Name)) start = null;
                }
                else if (name.StartsWith("ldarg") && !name.StartsWith("ldarga") && start == null && !self)
                {
                    int index = (char.IsDigit(name[name.Length - 1]) ? name[name.Length - 1] - '0' : operand) - (method.IsStatic ? 0 : 1);
                    if (index >= 0) start = Key(method) + "#" + index;
                }
                else if (op == OpCodes.Stfld && start != null && !start.Contains("#"))
                {
                    FieldInfo field = Resolve(() => method.Module.ResolveField(operand, Generic(method.DeclaringType), null));
                    if (field != null && field.DeclaringType.Name.StartsWith("<")) locals[field.MetadataToken] = start;
                    else if (field != null) Stored.Add((field.DeclaringType.FullName + "." + field.Name, start));
                    start = second = null;
                }
                else if (name.StartsWith("stloc"))
                {
                    locals[Local(name, operand)] = start;
                    start = second = null;
                }
                else if (name.StartsWith("ldloc") && !name.StartsWith("ldloca"))
                {
                    if (start == null) locals.TryGetValue(Local(name, operand), out start);
                    else if (second == null) locals.TryGetValue(Local(name, operand), out second);
                }
                else if (!(name.StartsWith("ldarg") || name.StartsWith("ldc") || name == "ldnull" || name == "ldstr" || name == "dup"
                           || name == "castclass" || name == "isinst" || name == "ldsfld" || name == "newobj" || name == "box"))
                {
                    start = second = null;
                }
            }
        }

        /// <summary>The field that a property getter of the app only returns (ldarg.0, ldfld, ret, as compiled with or without optimisation).</summary>
        private static readonly Dictionary<MethodInfo, FieldInfo> Backing = new Dictionary<MethodInfo, FieldInfo>();

        private static FieldInfo BackingField(MethodInfo getter)
        {
            if (getter == null) return null;
            if (!Backing.TryGetValue(getter, out FieldInfo field)) Backing[getter] = field = ReturnedField(getter);
            return field;
        }

        private static FieldInfo ReturnedField(MethodInfo getter)
        {
            if (getter == null || !getter.Name.StartsWith("get_") || getter.IsStatic || getter.DeclaringType?.Assembly != typeof(View).Assembly) return null;
            byte[] il = Resolve(() => getter.GetMethodBody()?.GetILAsByteArray());
            if (il == null) return null;
            int i = il.Length > 0 && il[0] == 0x00 ? 1 : 0; // nop
            string rest = il.Length >= i + 6 ? BitConverter.ToString(il, i + 6) : null;
            if (il.Length < i + 6 || il[i] != 0x02 || il[i + 1] != 0x7B || rest != "2A" && rest != "0A-2B-00-06-2A") return null;
            return Resolve(() => getter.Module.ResolveField(BitConverter.ToInt32(il, i + 2), Generic(getter.DeclaringType), null));
        }

        private static bool InstanceOfArgument(MethodInfo called)
        {
            if (called == null || called.IsStatic || !called.IsGenericMethod || called.DeclaringType?.Assembly != typeof(View).Assembly) return false;
            MethodInfo definition = called.GetGenericMethodDefinition();
            ParameterInfo[] parameters = definition.GetParameters();
            return parameters.Length > 0 && definition.ReturnType.IsGenericParameter && parameters[0].ParameterType == definition.ReturnType;
        }

        /// <summary>Whether a method of the app calls Object.Instantiate (a byte of a call opcode followed by its token).</summary>
        private static bool Instantiates(MethodInfo method)
        {
            byte[] il = Resolve(() => method.GetMethodBody()?.GetILAsByteArray());
            for (int i = 0; il != null && i + 4 < il.Length; i++)
                if ((il[i] == 0x28 || il[i] == 0x6F) && Resolve(() => method.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1), Generic(method.DeclaringType), null))?.Name == "Instantiate")
                    return true;
            return false;
        }

        private static int Local(string name, int operand) => char.IsDigit(name[name.Length - 1]) ? name[name.Length - 1] - '0' : operand;

        private static Type[] Generic(Type type) => type != null && type.IsGenericType ? type.GetGenericArguments() : null;

        private static T Resolve<T>(Func<T> resolve) where T : class
        {
            try { return resolve(); } catch (Exception) { return null; }
        }
    }
}
