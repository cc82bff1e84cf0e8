// Stand-in for the host ERP framework (PX.Data): not the real framework. Rows, attributes and an
// in-memory database, written from how the package calls them, so that its code can run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PX.Common
{
    public class PXLocalizableAttribute : Attribute { }
}

namespace PX.Data
{
    public interface IBqlTable { }
    public interface IBqlField { }

    /// <summary>A row; it keeps its cache extensions.</summary>
    public abstract class PXBqlTable
    {
        internal Dictionary<Type, PXCacheExtension> Exts = new();
        internal PXCacheExtension Ext(Type t) => Exts.TryGetValue(t, out var e) ? e : Exts[t] = (PXCacheExtension)Activator.CreateInstance(t);
        internal PXBqlTable Clone()
        {
            var c = (PXBqlTable)MemberwiseClone();
            c.Exts = Exts.ToDictionary(k => k.Key, k => (PXCacheExtension)k.Value.Clone());
            return c;
        }
    }

    public abstract class PXCacheExtension { internal object Clone() => MemberwiseClone(); }
    public abstract class PXCacheExtension<T> : PXCacheExtension where T : IBqlTable { }

    public static class PXCacheExtensionMethods
    {
        public static T GetExtension<T>(this PXBqlTable row) where T : PXCacheExtension => (T)row?.Ext(typeof(T));
    }

    public class PXEventSubscriberAttribute : Attribute { }
    /// <summary>A field stored in the database.</summary>
    public class PXDBFieldAttribute : PXEventSubscriberAttribute
    {
        public bool IsKey { get; set; }
        public bool IsUnicode { get; set; }
        public string InputMask { get; set; }
        public Type BqlField { get; set; }
    }
    /// <summary>A field that is not stored.</summary>
    public class PXUnboundFieldAttribute : PXEventSubscriberAttribute { }
    public class PXDBStringAttribute : PXDBFieldAttribute { public PXDBStringAttribute(int length = -1) { } }
    public class PXDBIntAttribute : PXDBFieldAttribute { }
    public class PXDBBoolAttribute : PXDBFieldAttribute { }
    public class PXDBDecimalAttribute : PXDBFieldAttribute { }
    public class PXDBIdentityAttribute : PXDBFieldAttribute { }
    public class PXDBCreatedByIDAttribute : PXDBFieldAttribute { }
    public class PXDBCreatedByScreenIDAttribute : PXDBFieldAttribute { }
    public class PXDBCreatedDateTimeAttribute : PXDBFieldAttribute { }
    public class PXDBLastModifiedByIDAttribute : PXDBFieldAttribute { }
    public class PXDBLastModifiedByScreenIDAttribute : PXDBFieldAttribute { }
    public class PXDBLastModifiedDateTimeAttribute : PXDBFieldAttribute { }
    public class PXBoolAttribute : PXUnboundFieldAttribute { }
    public class PXIntAttribute : PXUnboundFieldAttribute { }
    public class PXStringAttribute : PXUnboundFieldAttribute { }
    public class PXDateAttribute : PXUnboundFieldAttribute { }
    /// <summary>Stand-in numbering: a key that gets the next number when the row is inserted.</summary>
    public class AutoNumberAttribute : PXEventSubscriberAttribute { }
    public class PXDBScalarAttribute : PXEventSubscriberAttribute { public Type Search; public PXDBScalarAttribute(Type search) { Search = search; } }
    public class PXSelectorAttribute : PXEventSubscriberAttribute { public Type Search; public PXSelectorAttribute(Type search) { Search = search; } }
    public enum PXPersistingCheck { Nothing, Null, NullOrBlank }
    public class PXDefaultAttribute : PXEventSubscriberAttribute
    {
        public object Constant; public Type Source;
        public PXDefaultAttribute(object constant) { Constant = constant; }
        public PXDefaultAttribute(Type source) { Source = source; }
        /// <summary>
        /// PersistingCheck is only stored, so a null field is never refused at save; the real
        /// PXDefault by default fails the save when the field is still null.
        /// </summary>
        public PXPersistingCheck PersistingCheck { get; set; }
    }
    public enum PXCacheRights { Select, Update }
    public class PXStringListAttribute : PXEventSubscriberAttribute { public PXStringListAttribute(string[] values, string[] labels) { } }
    public class PXCacheNameAttribute : Attribute { public PXCacheNameAttribute(string name) { } }
    public class PXHiddenAttribute : Attribute { }
    public class PXReadOnlyViewAttribute : Attribute { }
    public class PXOverrideAttribute : Attribute { }
    public class PXButtonAttribute : Attribute { public bool CommitChanges { get; set; } }

    /// <summary>A field of a row type: a property of the row or of one of its cache extensions.</summary>
    internal class DacField
    {
        public PropertyInfo P; public Type Ext; public string Name => P.Name;
        public object Get(object row) => row == null ? null : P.GetValue(Ext == null ? row : ((PXBqlTable)row).Ext(Ext));
        public void Set(object row, object v) => P.SetValue(Ext == null ? row : ((PXBqlTable)row).Ext(Ext), v);
        public T Attr<T>() where T : Attribute => P.GetCustomAttribute<T>();
    }

    internal static class Dac
    {
        static readonly Dictionary<Type, List<DacField>> fields = new();
        public static string Name(Type field) => char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1);
        public static Type ExtOf(Type field) => field.DeclaringType.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(PXCacheExtension<>) ? field.DeclaringType : null;
        public static Type TableOf(Type field) => ExtOf(field)?.BaseType.GetGenericArguments()[0] ?? field.DeclaringType;
        public static DacField Field(Type field) => Fields(TableOf(field)).First(f => f.Name == Name(field));
        public static DacField Field(Type table, string name) => Fields(table).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        public static List<DacField> Fields(Type t)
        {
            if (fields.TryGetValue(t, out var list)) return list;
            list = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).Select(p => new DacField { P = p }).ToList();
            foreach (var ext in Plugins.Types.Where(x => x.BaseType == typeof(PXCacheExtension<>).MakeGenericType(t) && Plugins.Active(x)))
                list.AddRange(ext.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => new DacField { P = p, Ext = ext }));
            return fields[t] = list;
        }
        public static IEnumerable<DacField> Keys(Type t) => Fields(t).Where(f => f.Attr<PXDBFieldAttribute>()?.IsKey == true);
        public static bool SameKeys(Type t, object a, object b) => Keys(t).All(k => Equals(k.Get(a), k.Get(b)));
        public static object Copy(object row) => ((PXBqlTable)row).Clone();
        public static void CopyInto(Type t, object from, object to)
        {
            foreach (var f in Fields(t).Where(f => f.Ext == null)) f.Set(to, f.Get(from));
            ((PXBqlTable)to).Exts = ((PXBqlTable)Copy(from)).Exts;
        }
    }

    /// <summary>The application's types, from the assemblies in its folder (as the host loads its Bin folder).</summary>
    internal static class Plugins
    {
        static Type[] types;
        public static Type[] Types => types ??= Load();
        static Type[] Load()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToHashSet();
            foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Where(f => !loaded.Contains(Path.GetFileNameWithoutExtension(f))))
                try { Assembly.LoadFrom(f); } catch (Exception) { }
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).ToArray();
        }
        public static bool Active(Type t) => t.GetMethod("IsActive", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null) is not false;
    }

    /// <summary>The in-memory database: one table per row type, rows kept as copies.</summary>
    public static class PXDatabase
    {
        static Dictionary<Type, List<object>> tables = new();
        public static void Reset() { tables = new(); PXTransactionScope.Reset(); }
        internal static List<object> Table(Type t) => tables.TryGetValue(t, out var l) ? l : tables[t] = new();
        internal static Dictionary<Type, List<object>> Snapshot() => tables.ToDictionary(k => k.Key, k => k.Value.ToList());
        internal static void Restore(Dictionary<Type, List<object>> s) => tables = s;
        internal static void Write(Type t, object row, bool delete = false)
        {
            var table = Table(t);
            // A written row replaces any stored row with the same keys, whereas a real database
            // refuses to insert a duplicate key.
            int i = table.FindIndex(r => Dac.SameKeys(t, r, row));
            if (i >= 0) table.RemoveAt(i);
            if (delete) return;
            var copy = Dac.Copy(row);
            foreach (var f in Dac.Fields(t).Where(f => f.Attr<PXUnboundFieldAttribute>() != null || f.Attr<PXDBScalarAttribute>() != null)) f.Set(copy, null);
            table.Insert(i >= 0 ? i : table.Count, copy);
        }
        /// <summary>
        /// Gives the highest value so far plus one, so a number freed by deleting the top row is
        /// handed out again; a database identity never reuses one.
        /// </summary>
        internal static int Next(Type t, DacField f, IEnumerable<object> held) =>
            Table(t).Concat(held).Select(r => Convert.ToInt32(f.Get(r) ?? 0)).DefaultIfEmpty(0).Max() + 1;
    }

    /// <summary>The first open scope takes a snapshot of the database; a scope left without Complete() puts it back.</summary>
    public class PXTransactionScope : IDisposable
    {
        static int depth;
        static Dictionary<Type, List<object>> snapshot;
        bool completed;
        internal static void Reset() { depth = 0; snapshot = null; }
        public PXTransactionScope() { if (depth++ == 0) snapshot = PXDatabase.Snapshot(); }
        public void Complete() => completed = true;
        public void Dispose()
        {
            if (!completed && snapshot != null) PXDatabase.Restore(snapshot);
            if (--depth == 0) snapshot = null;
        }
    }
}

namespace PX.Data.ReferentialIntegrity.Attributes
{
    public class PrimaryKeyOf<T> where T : class, IBqlTable, new()
    {
        static T Find(PXGraph graph, Type[] keys, object[] values) =>
            graph.Caches[typeof(T)].Rows().Cast<T>().FirstOrDefault(r => keys.Select((k, i) => Equals(Dac.Field(k).Get(r), values[i])).All(b => b));
        public class By<K1> { protected static T FindBy(PXGraph graph, object k1) => Find(graph, new[] { typeof(K1) }, new[] { k1 }); }
        public class By<K1, K2, K3, K4>
        {
            protected static T FindBy(PXGraph graph, object k1, object k2, object k3, object k4) =>
                Find(graph, new[] { typeof(K1), typeof(K2), typeof(K3), typeof(K4) }, new[] { k1, k2, k3, k4 });
        }
    }
}
