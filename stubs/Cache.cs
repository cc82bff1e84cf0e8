// Stand-in for the host ERP framework (PX.Data caches): not the real framework. A graph's cache of
// one row type: the rows it has read and changed, defaults, events, and the field state a screen shows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    public class PXCache
    {
        enum Status { Held, Inserted, Updated, Deleted }
        class Entry { public object Row, Orig; public Status S; }
        readonly List<Entry> items = new();
        readonly Dictionary<(object, string, bool), bool> ui = new();
        internal readonly Dictionary<(object, string), Exception> Errors = new();
        readonly Type type;
        object current;

        public PXCache(PXGraph graph, Type type) { Graph = graph; this.type = type; }
        public PXGraph Graph { get; }
        public Type GetItemType() => type;
        public object Current { get => current; set { current = value; Graph.CurrentChanged(this); } }
        public IEnumerable<object> Inserted => With(Status.Inserted);
        public IEnumerable<object> Updated => With(Status.Updated);
        public IEnumerable<object> Deleted => With(Status.Deleted);
        public bool IsDirty => items.Any(e => e.S != Status.Held);
        IEnumerable<object> With(Status s) => items.Where(e => e.S == s).Select(e => e.Row).ToList();

        /// <summary>The stored rows merged with this cache: held instances, inserted rows added, deleted left out.</summary>
        internal List<object> Rows()
        {
            var rows = new List<object>();
            foreach (var stored in PXDatabase.Table(type))
            {
                var e = items.FirstOrDefault(i => i.S != Status.Inserted && Dac.SameKeys(type, i.Row, stored));
                if (e == null)
                {
                    var row = Dac.Copy(stored);
                    foreach (var f in Dac.Fields(type).Where(f => f.Attr<PXDBScalarAttribute>() != null))
                        f.Set(row, Query.Search(f.Attr<PXDBScalarAttribute>().Search, Graph, new Ctx { G = Graph }.With(type, row)));
                    items.Add(e = new Entry { Row = row, Orig = Dac.Copy(row) });
                }
                if (e.S != Status.Deleted) rows.Add(e.Row);
            }
            return rows.Concat(Inserted).ToList();
        }
        Entry Locate(object row) => items.FirstOrDefault(e => e.Row == row)
            ?? items.FirstOrDefault(e => e.S != Status.Inserted && Dac.SameKeys(type, e.Row, row));
        /// <summary>The cache's entry for a row, reading the stored rows first when the cache has none yet.</summary>
        Entry LocateOrRead(object row)
        {
            if (Locate(row) is { } e) return e;
            Rows();
            return Locate(row);
        }

        /// <summary>
        /// Raises no RowInserting or RowInserted events and makes no key check. The real Insert
        /// returns null when a row with the same keys is already in the cache, while here the
        /// duplicate is added.
        /// </summary>
        public object Insert(object row)
        {
            row ??= Activator.CreateInstance(type);
            foreach (var f in Dac.Fields(type).Where(f => f.Get(row) == null))
            {
                // The number is given at insert here. Real auto-numbering shows a placeholder
                // until the row is saved and assigns the number only then.
                if (f.Attr<AutoNumberAttribute>() != null)
                    f.Set(row, PXDatabase.Next(type, f, Inserted).ToString("000000"));
                else if (RaiseFieldDefaulting(f, row) is object v) f.Set(row, v);
            }
            items.Add(new Entry { Row = row, Orig = Dac.Copy(row), S = Status.Inserted });
            Current = row;
            return row;
        }

        /// <summary>
        /// Raises no RowUpdating event, which the real Update raises before it changes the row.
        /// </summary>
        public object Update(object row)
        {
            var e = LocateOrRead(row);
            if (e == null) return Insert(row);
            if (e.Row != row) Dac.CopyInto(type, row, e.Row);
            var old = e.Orig;
            foreach (var f in Dac.Fields(type))
                if (!Equals(f.Get(old), f.Get(e.Row)))
                    Raise("FieldUpdated", f.Name, new PXEventArgs { Row = e.Row, OldValue = f.Get(old), NewValue = f.Get(e.Row) });
            Raise("RowUpdated", null, new PXEventArgs { Row = e.Row, OldRow = old });
            if (e.S == Status.Held) e.S = Status.Updated;
            e.Orig = Dac.Copy(e.Row);
            Current = e.Row;
            return e.Row;
        }

        /// <summary>
        /// Raises no RowDeleting or RowDeleted events, unlike the real Delete.
        /// </summary>
        public object Delete(object row)
        {
            var e = LocateOrRead(row);
            if (e == null) return null;
            if (e.S == Status.Inserted) items.Remove(e); else e.S = Status.Deleted;
            if (current == e.Row) current = null;
            return e.Row;
        }

        internal void Persist()
        {
            foreach (var e in items.ToList())
            {
                if (e.S == Status.Held) continue;
                // Identity fields stay null until they are persisted here, whereas the real cache
                // gives an inserted row a temporary negative identity at once.
                if (e.S == Status.Inserted)
                    foreach (var f in Dac.Fields(type).Where(f => f.Attr<PXDBIdentityAttribute>() != null && f.Get(e.Row) == null))
                        f.Set(e.Row, PXDatabase.Next(type, f, new object[0]));
                PXDatabase.Write(type, e.Row, e.S == Status.Deleted);
                if (e.S == Status.Deleted) items.Remove(e);
                e.S = Status.Held;
                e.Orig = Dac.Copy(e.Row);
            }
        }
        internal void Clear() { items.Clear(); current = null; }

        internal void Raise(string kind, string field, PXEventArgs args) => Graph.Handler(type.Name, kind, field)?.Invoke(this, args);
        internal void RaiseRowPersisting() { Errors.Clear(); foreach (var r in Inserted.Concat(Updated)) Raise("RowPersisting", null, new PXEventArgs { Row = r }); }
        public void RaiseRowSelected(object row) => Raise("RowSelected", null, new PXRowSelectedEventArgs { Row = row });

        object RaiseFieldDefaulting(DacField f, object row)
        {
            var d = f.Attr<PXDefaultAttribute>();
            var a = new PXEventArgs { Row = row, NewValue = d?.Source != null ? Query.Search(d.Source, Graph, new Ctx { G = Graph, Def = row }) : d?.Constant };
            Raise("FieldDefaulting", f.Name, a);
            return a.NewValue;
        }
        public void RaiseFieldDefaulting<F>(object row, out object newValue) where F : IBqlField => newValue = RaiseFieldDefaulting(Dac.Field(typeof(F)), row);

        public void SetValue<F>(object row, object value) where F : IBqlField => Dac.Field(typeof(F)).Set(row, value);
        /// <summary>
        /// Raises only FieldUpdated. The real SetValueExt first raises FieldUpdating and
        /// FieldVerifying, where a handler can change or reject the value.
        /// </summary>
        public void SetValueExt<F>(object row, object value) where F : IBqlField
        {
            var f = Dac.Field(typeof(F));
            var old = f.Get(row);
            f.Set(row, value);
            Raise("FieldUpdated", f.Name, new PXEventArgs { Row = row, OldValue = old, NewValue = value });
            if (Locate(row) is { S: Status.Held } e) e.S = Status.Updated;
        }
        /// <summary>Records the field's error; true, as no handler here takes the exception over, so the caller throws it.</summary>
        public bool RaiseExceptionHandling<F>(object row, object value, Exception e) where F : IBqlField { Errors[(row, Dac.Name(typeof(F)).ToLower())] = e; return true; }

        internal void SetUI(object row, Type field, bool visible, bool value) => ui[(row, Dac.Name(field).ToLower(), visible)] = value;
        bool UI(object row, string field, bool visible, bool dflt) =>
            ui.TryGetValue((row, field, visible), out var v) || ui.TryGetValue((null, field, visible), out v) ? v : dflt;

        /// <summary>What the screen shows for a field: its value after FieldSelecting, enabled, visible, its error.</summary>
        public PXFieldState GetStateExt(object row, string fieldName)
        {
            var f = Dac.Field(type, fieldName);
            var a = new PXFieldSelectingEventArgs { Row = row, ReturnValue = f?.Get(row) };
            Raise("FieldSelecting", fieldName, a);
            var attr = f?.Attr<PXUIFieldAttribute>();
            string key = fieldName.ToLower();
            return new PXFieldState
            {
                Value = a.ReturnValue,
                Enabled = UI(row, key, false, attr?.Enabled ?? true),
                Visible = UI(row, key, true, attr?.Visible ?? true),
                Error = Errors.TryGetValue((row, key), out var e) ? e.Message : null
            };
        }

        /// <summary>The rows a field's selector offers for a row.</summary>
        public List<object> SelectorRows(object row, string fieldName)
        {
            var q = Query.For(Dac.Field(type, fieldName).Attr<PXSelectorAttribute>().Search);
            return q.Run(Graph, null, new Ctx { G = Graph, Def = row }).Select(c => c.Rows[q.From]).ToList();
        }
    }

    public class PXCache<T> : PXCache where T : class
    {
        public PXCache(PXGraph graph) : base(graph, typeof(T)) { }
        public static T Update(PXGraph graph, T row) => (T)graph.Caches[typeof(T)].Update(row);
    }

    public class PXFieldState { public object Value; public bool Enabled, Visible; public string Error; }

    public class PXEventArgs { public object Row { get; set; } public object OldRow, OldValue, NewValue; public object ReturnValue { get; set; } }
    public class PXRowSelectedEventArgs : PXEventArgs { }
    public class PXFieldSelectingEventArgs : PXEventArgs { }
    public delegate void PXRowSelected(PXCache sender, PXRowSelectedEventArgs e);

    /// <summary>The typed event arguments of handlers written as <c>_(Events.X&lt;...&gt; e)</c>.</summary>
    public class Events
    {
        public abstract class Args { public PXCache Cache { get; internal set; } internal PXEventArgs A; }
        public abstract class Args<TRow> : Args { public TRow Row => (TRow)A.Row; }
        public class RowSelected<T> : Args<T> { }
        public class RowUpdated<T> : Args<T> { public T OldRow => (T)A.OldRow; }
        public class RowPersisting<T> : Args<T> { }
        public class FieldUpdated<T, F> : Args<T> { public object NewValue => A.NewValue; }
        public class FieldUpdated<F> : Args<object> { }
    }

    public class PXUIFieldAttribute : PXEventSubscriberAttribute
    {
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Required { get; set; }
        public PXCacheRights MapEnableRights { get; set; }
        public static void SetEnabled<F>(PXCache cache, object row, bool enabled) where F : IBqlField => cache.SetUI(row, typeof(F), false, enabled);
        public static void SetVisible<F>(PXCache cache, object row, bool visible) where F : IBqlField => cache.SetUI(row, typeof(F), true, visible);
    }
}
