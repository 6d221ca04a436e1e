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
    /// call starts from (also through a local that holds it), or by the type that makes the call on itself; the T of a view's ViewData.GetMeta&lt;T&gt; by the view.
    /// This is what an authored prefab holds for that field, so the host's placeholders carry it.
    /// </summary>
    public static class CodeAsks
    {
        private static readonly string[] Getters = { "GetComponent", "GetComponentInChildren", "GetComponentInParent", "GetPrefabObject", "GetMeta" };
        private static readonly Dictionary<short, OpCode> Codes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        private static readonly Dictionary<string, List<Type>> Asked = new Dictionary<string, List<Type>>();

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
        }

        private const string Prefab = "/prefab";

        public static List<Type> Of(FieldInfo field) => Get(field.DeclaringType.FullName + "." + field.Name);

        public static List<Type> Of(Type self) => Get(self.FullName);

        /// <summary>What GetPrefabObject&lt;T&gt; asks of the anchor that the field holds: the anchor's prefab carries it.</summary>
        public static List<Type> OfPrefab(FieldInfo field) => Get(field.DeclaringType.FullName + "." + field.Name + Prefab);

        public static List<Type> OfPrefab(Type self) => Get(self.FullName + Prefab);

        private static List<Type> Get(string key) => Asked.TryGetValue(key, out List<Type> types) ? types : new List<Type>();

        private static void Scan(MethodBase method, Type owner)
        {
            byte[] il;
            try { il = method.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { return; }
            if (il == null) return;
            string start = null;
            bool self = false, other = false, first = false; // other: a value pushed before the field; first: the field came first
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
                if (start == null && !self && (name.StartsWith("ldarg") || name.StartsWith("ldc") || name == "ldnull" || name == "ldstr" || name == "ldsfld")) other = true;
                if (op == OpCodes.Ldfld)
                {
                    FieldInfo field = Resolve(() => method.Module.ResolveField(operand, Generic(method.DeclaringType), null));
                    self = wasSelf && field != null && field.Name == "<>4__this";
                    if (start == null && field != null && !field.Name.StartsWith("<") && !field.DeclaringType.Name.StartsWith("<"))
                    {
                        start = field.DeclaringType.FullName + "." + field.Name;
                        first = !other;
                    }
                }
                else if (op == OpCodes.Call || op == OpCodes.Callvirt)
                {
                    MethodInfo called = Resolve(() => method.Module.ResolveMethod(operand, Generic(method.DeclaringType), null)) as MethodInfo;
                    // What is taken from the object that an anchor spawned (anchor.GetPrefabObject().GetComponent<T>()) is its prefab's.
                    string spawned = called?.Name == "GetPrefabObject" && start != null && !start.EndsWith(Prefab) ? start + Prefab : null;
                    bool getter = called != null && called.IsGenericMethod && Getters.Contains(called.Name) && !called.ContainsGenericParameters;
                    if (getter || called != null && called.DeclaringType == typeof(XmlDocument) && called.Name == "LoadXml")
                    {
                        string key = called.Name == "GetMeta" ? owner.FullName : start ?? (called.Name == "GetPrefabObject" || wasSelf ? owner.FullName : null);
                        if (key != null && called.Name == "GetPrefabObject") key += Prefab;
                        if (key != null)
                        {
                            if (!Asked.TryGetValue(key, out List<Type> types)) Asked[key] = types = new List<Type>();
                            Type asked = getter ? called.GetGenericArguments()[0] : typeof(XmlDocument);
                            if (!types.Contains(asked)) types.Add(asked);
                        }
                        start = null;
                        other = false;
                    }
                    else if (called != null && called.IsStatic && !first) start = null; // Instantiate(prefab, field) answers a copy of prefab, not of field
                    start = spawned ?? start;
                }
                else if (name.StartsWith("stloc"))
                {
                    locals[Local(name, operand)] = start;
                    start = null;
                    other = false;
                }
                else if (name.StartsWith("ldloc") && !name.StartsWith("ldloca"))
                {
                    if (start == null) locals.TryGetValue(Local(name, operand), out start);
                    if (start == null) other = true;
                }
                else if (!(name.StartsWith("ldarg") || name.StartsWith("ldc") || name == "ldnull" || name == "ldstr" || name == "dup"
                           || name == "castclass" || name == "isinst" || name == "ldsfld" || name == "newobj" || name == "box"))
                {
                    start = null;
                    other = false;
                }
            }
        }

        private static int Local(string name, int operand) => char.IsDigit(name[name.Length - 1]) ? name[name.Length - 1] - '0' : operand;

        private static Type[] Generic(Type type) => type != null && type.IsGenericType ? type.GetGenericArguments() : null;

        private static T Resolve<T>(Func<T> resolve) where T : class
        {
            try { return resolve(); } catch (Exception) { return null; }
        }
    }
}
