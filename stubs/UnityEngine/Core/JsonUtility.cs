// Stand-in for the Unity engine's JsonUtility (the engine's serialization rules: public and [SerializeField] fields, nested [Serializable] types, arrays/lists, enums as numbers), so the game's scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineBase(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);

        static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                var chain = new List<Type>();
                for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!fi.IsInitOnly && Cloner.IsSerialized(fi) && Cloner.IsSerializableType(fi.FieldType)) list.Add(fi);
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        // ---- writing ----
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum || obj is string || obj is IList) return "{}";
            var sb = new StringBuilder();
            WriteObjectAt(sb, obj, prettyPrint, 0, 0);
            return sb.ToString();
        }

        static void Indent(StringBuilder sb, bool pretty, int level)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', level * 4);
        }

        static void WriteValue(StringBuilder sb, object v, Type type, bool pretty, int level, int depth)
        {
            if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(v ?? 0, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                return;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: sb.Append((bool)v ? "true" : "false"); return;
                case TypeCode.Single: WriteFloat(sb, (float)v); return;
                case TypeCode.Double: WriteDouble(sb, (double)v); return;
                case TypeCode.Decimal: sb.Append(((decimal)v).ToString(CultureInfo.InvariantCulture)); return;
                case TypeCode.Char: sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture)); return;
                case TypeCode.String: WriteString(sb, (string)v ?? string.Empty); return;
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = v as Object;
                sb.Append("{\"instanceID\":").Append(Object.IsAlive(o) ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            var elem = ElementType(type);
            if (elem != null)
            {
                sb.Append('[');
                var list = v as IList;
                int n = list?.Count ?? 0;
                for (int i = 0; i < n; i++)
                {
                    if (i > 0) sb.Append(',');
                    Indent(sb, pretty, level + 1);
                    WriteValue(sb, list[i], elem, pretty, level + 1, depth + 1);
                }
                if (n > 0) Indent(sb, pretty, level);
                sb.Append(']');
                return;
            }
            if (depth > 10) { sb.Append("{}"); return; }
            // the engine has no null for serializable classes: it writes a default one
            if (v == null) v = NewInstance(type);
            if (v == null) { sb.Append("{}"); return; }
            WriteObjectAt(sb, v, pretty, level, depth);
        }

        static void WriteObjectAt(StringBuilder sb, object obj, bool pretty, int level, int depth)
        {
            sb.Append('{');
            var fields = Fields(obj.GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                Indent(sb, pretty, level + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, level + 1, depth + 1);
            }
            if (fields.Length > 0) Indent(sb, pretty, level);
            sb.Append('}');
        }

        static void WriteFloat(StringBuilder sb, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) { sb.Append('0'); return; }
            var s = f.ToString("R", CultureInfo.InvariantCulture);
            sb.Append(s);
            if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) sb.Append(".0");
        }

        static void WriteDouble(StringBuilder sb, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) { sb.Append('0'); return; }
            var s = d.ToString("R", CultureInfo.InvariantCulture);
            sb.Append(s);
            if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) sb.Append(".0");
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static object NewInstance(Type t)
        {
            if (t.IsAbstract || t.IsInterface) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- reading ----
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            Overwrite(json, ref objectToOverwrite);
        }

        static void Overwrite(string json, ref object target)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                FillObject(doc.RootElement, target, 0);
            }
        }

        static void FillObject(JsonElement e, object target, int depth)
        {
            foreach (var fi in Fields(target.GetType()))
            {
                if (!e.TryGetProperty(fi.Name, out var v)) continue;
                try
                {
                    var current = fi.GetValue(target);
                    fi.SetValue(target, Read(v, fi.FieldType, current, depth + 1));
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException || ex is ArgumentException)
                {
                    // a value of the wrong kind leaves the field as it was
                }
            }
        }

        static object Read(JsonElement v, Type type, object current, int depth)
        {
            if (type.IsEnum)
            {
                if (v.ValueKind == JsonValueKind.String) return Enum.Parse(type, v.GetString(), true);
                return Enum.ToObject(type, (long)v.GetDouble());
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    if (v.ValueKind == JsonValueKind.Number) return v.GetDouble() != 0;
                    return v.GetBoolean();
                case TypeCode.Single: return (float)Number(v);
                case TypeCode.Double: return Number(v);
                case TypeCode.Decimal: return (decimal)Number(v);
                case TypeCode.Char: return (char)(int)Number(v);
                case TypeCode.String:
                    return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? string.Empty : v.GetRawText();
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    if (v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var l)) return Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                    if (v.ValueKind == JsonValueKind.Number && v.TryGetUInt64(out var ul)) return Convert.ChangeType(ul, type, CultureInfo.InvariantCulture);
                    return Convert.ChangeType(Math.Truncate(Number(v)), type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("instanceID", out var id) && id.TryGetInt32(out var iid))
                {
                    if (iid == 0) return null;
                    foreach (var o in EngineLoop.EnumerateLive(typeof(Object), true))
                        if (o.GetInstanceID() == iid && type.IsInstanceOfType(o)) return o;
                }
                return current;
            }
            var elem = ElementType(type);
            if (elem != null)
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var items = new List<object>();
                foreach (var item in v.EnumerateArray()) items.Add(Read(item, elem, null, depth + 1));
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object || depth > 10) return current;
            object target = current ?? NewInstance(type);
            if (target == null) return current;
            FillObject(v, target, depth);
            return target;
        }

        static double Number(JsonElement v)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.Number: return v.GetDouble();
                case JsonValueKind.String: return double.Parse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture);
                case JsonValueKind.True: return 1;
                case JsonValueKind.False: return 0;
                default: throw new FormatException("not a number");
            }
        }
    }
}
