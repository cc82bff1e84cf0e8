// Stand-in for the host ERP framework (BQL): not the real framework. Queries are types; the stand-in
// builds each one into a tree of nodes once and evaluates it for real against the rows it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;

namespace PX.Data
{
    /// <summary>What a query sees while it tests one result: the rows by type, its parameters, the graph.</summary>
    internal class Ctx
    {
        public PXGraph G; public object[] P; public object Def;
        public Dictionary<Type, object> Rows = new();
        public Ctx With(Type t, object row) => new Ctx { G = G, P = P, Def = Def, Rows = new(Rows) { [t] = row } };
        public object Current(Type table) => Def != null && table.IsInstanceOfType(Def) ? Def
            : table == typeof(AccessInfo) ? G.Accessinfo : G.Caches[table].Current;
    }

    /// <summary>Every part of a query: a condition, an operand, a comparison, a clause or a whole command.</summary>
    public abstract class BqlNode
    {
        internal virtual void Apply(Query q) { }
        internal virtual bool Test(Ctx c) => true;
        internal virtual object Value(Ctx c) => null;
        internal virtual bool Compare(object left, Ctx c) => true;
        internal virtual bool Link(bool before, Ctx c) => before;
        internal static bool Eq(object a, object b) => a != null && b != null && a.Equals(b);
    }

    internal class FieldNode : BqlNode
    {
        public Type Table; public DacField F;
        public FieldNode(Type field) { Table = Dac.TableOf(field); F = Dac.Field(field); }
        internal override object Value(Ctx c) => F.Get(c.Rows.GetValueOrDefault(Table));
    }
    public class JoinNode : BqlNode { internal Type Table; internal BqlNode On; internal bool Left; }
    public class OrderNode : BqlNode { internal List<(FieldNode F, bool Desc)> Keys = new(); }

    /// <summary>A query built from its type: the main table, joins, the condition, the order.</summary>
    public class Query
    {
        static readonly Dictionary<Type, Query> built = new();
        internal Type From; internal FieldNode Pick; internal BqlNode Where; int parameters;
        internal List<JoinNode> Joins = new(); internal List<(FieldNode F, bool Desc)> Order = new();

        internal static Query For(Type command)
        {
            if (built.TryGetValue(command, out var q)) return q;
            q = new Query();
            if (typeof(BqlNode).IsAssignableFrom(command)) ((BqlNode)Activator.CreateInstance(command)).Apply(q);
            else
            {
                var args = command.GetGenericArguments();
                q.From = args[0];
                foreach (var a in args.Skip(1)) q.Clause(q.Node(a));
            }
            return built[command] = q;
        }

        internal BqlNode Node(Type t)
        {
            if (typeof(IBqlField).IsAssignableFrom(t)) return new FieldNode(t);
            var n = (BqlNode)Activator.CreateInstance(t);
            n.Apply(this);
            return n;
        }
        internal int NextParameter() => parameters++;
        internal void Clause(BqlNode n)
        {
            if (n is JoinNode j) Joins.Add(j);
            else if (n is OrderNode o) Order.AddRange(o.Keys);
            else Where = n;
        }
        internal void AddJoins(Type joins) { if (Activator.CreateInstance(joins) is IFbqlJoin j) j.AddTo(this); }

        internal List<Ctx> Run(PXGraph g, object[] p, Ctx outer = null)
        {
            var start = new Ctx { G = g, P = p, Def = outer?.Def, Rows = new(outer?.Rows ?? new()) };
            var results = new List<Ctx>();
            var joined = Joins.Select(j => g.Caches[j.Table].Rows()).ToList();
            foreach (var row in g.Caches[From].Rows())
            {
                var sets = new List<Ctx> { start.With(From, row) };
                foreach (var (j, rows) in Joins.Zip(joined))
                    sets = sets.SelectMany(s =>
                    {
                        var m = rows.Select(r => s.With(j.Table, r)).Where(j.On.Test).ToList();
                        return m.Count > 0 || !j.Left ? m : new List<Ctx> { s.With(j.Table, null) };
                    }).ToList();
                results.AddRange(sets.Where(s => Where == null || Where.Test(s)));
            }
            // Without an OrderBy, results come in stored order followed by the rows inserted in
            // the cache; the real select sorts them by the main table's key fields instead.
            if (Order.Count > 0) results = results.OrderBy(r => r, Comparer<Ctx>.Create(CompareOrder)).ToList();
            return results;
        }
        int CompareOrder(Ctx a, Ctx b)
        {
            foreach (var (f, desc) in Order)
            {
                int c = Comparer.Default.Compare(f.Value(a), f.Value(b));
                if (c != 0) return desc ? -c : c;
            }
            return 0;
        }
        /// <summary>The value a Search gives for a row (defaulting, scalar and selector searches).</summary>
        internal static object Search(Type search, PXGraph g, Ctx outer) => For(search) is var q && q.Run(g, null, outer).FirstOrDefault() is Ctx r ? q.Pick.Value(r) : null;
    }

    /// <summary>
    /// This stub enumerates the main table's rows themselves. The real PXResultset yields PXResult
    /// objects that can also be cast to each joined table, and this class keeps no joined rows.
    /// </summary>
    public class PXResultset<T> : IEnumerable<T> where T : class
    {
        readonly List<T> rows;
        public PXResultset(IEnumerable<T> rows) { this.rows = rows.ToList(); }
        public int Count => rows.Count;
        public IEnumerable<T> FirstTableItems => rows;
        public T TopFirst => rows.FirstOrDefault();
        public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => rows.GetEnumerator();
        public static implicit operator T(PXResultset<T> r) => r?.TopFirst;
    }

    public static class GraphHelper
    {
        public static IEnumerable<T> RowCast<T>(this IEnumerable rows) => rows.Cast<T>();
    }

    // Classic BQL
    public class Search<F, W> : BqlNode
    {
        internal override void Apply(Query q) { q.Pick = (FieldNode)q.Node(typeof(F)); q.From = q.Pick.Table; q.Clause(q.Node(typeof(W))); }
    }
    public class Where<F, C> : BqlNode
    {
        BqlNode f, c;
        internal override void Apply(Query q) { f = q.Node(typeof(F)); c = q.Node(typeof(C)); }
        internal override bool Test(Ctx x) => c.Compare(f.Value(x), x);
    }
    public class Where<F, C, N> : Where<F, C>
    {
        BqlNode n;
        internal override void Apply(Query q) { base.Apply(q); n = q.Node(typeof(N)); }
        internal override bool Test(Ctx x) => n.Link(base.Test(x), x);
    }
    public class And<F, C> : Where<F, C> { internal override bool Link(bool before, Ctx x) => before && Test(x); }
    public class And<F, C, N> : Where<F, C, N> { internal override bool Link(bool before, Ctx x) => before && Test(x); }
    public class And<C> : BqlNode
    {
        BqlNode c;
        internal override void Apply(Query q) => c = q.Node(typeof(C));
        internal override bool Link(bool before, Ctx x) => before && c.Test(x);
    }
    public class Equal<O> : BqlNode
    {
        BqlNode o;
        internal override void Apply(Query q) => o = q.Node(typeof(O));
        internal override bool Compare(object left, Ctx x) => Eq(left, o.Value(x));
    }
    public class Greater<O> : BqlNode
    {
        BqlNode o;
        internal override void Apply(Query q) => o = q.Node(typeof(O));
        internal override bool Compare(object left, Ctx x) => left != null && o.Value(x) is object r && Comparer.Default.Compare(left, r) > 0;
    }
    public class InnerJoin<T, TOn> : JoinNode { internal override void Apply(Query q) { Table = typeof(T); On = q.Node(typeof(TOn)); } }
    public class On<C> : BqlNode
    {
        BqlNode c;
        internal override void Apply(Query q) => c = q.Node(typeof(C));
        internal override bool Test(Ctx x) => c.Test(x);
    }
    public class OrderBy<S> : OrderNode { internal override void Apply(Query q) => Keys.AddRange(((OrderNode)q.Node(typeof(S))).Keys); }
    public class Desc<F> : OrderNode { internal override void Apply(Query q) => Keys.Add(((FieldNode)q.Node(typeof(F)), true)); }

    // Operands
    public abstract class BqlParameter : BqlNode
    {
        protected int Index;
        internal override void Apply(Query q) => Index = q.NextParameter();
        internal override object Value(Ctx c) => c.P != null && Index < c.P.Length ? c.P[Index] : null;
    }
    public class Required<F> : BqlParameter { }
    public class Optional<F> : BqlParameter
    {
        internal override object Value(Ctx c) => c.P != null && Index < c.P.Length ? c.P[Index] : Dac.Field(typeof(F)).Get(c.Current(Dac.TableOf(typeof(F))));
    }
    public class Current<F> : BqlNode
    {
        internal override object Value(Ctx c) => Dac.Field(typeof(F)).Get(c.Current(Dac.TableOf(typeof(F))));
    }
    public abstract class BqlConstant : BqlNode
    {
        readonly object value;
        protected BqlConstant(object value) { this.value = value; }
        internal override object Value(Ctx c) => value;
    }
    public class int0 : BqlInt.Constant<int0> { public int0() : base(0) { } }

    /// <summary>Row-level security: always true here.</summary>
    public class Match<T, P> : Condition<Match<T, P>> { }
    public class Brackets<C> : Condition<Brackets<C>>
    {
        BqlNode c;
        internal override void Apply(Query q) => c = q.Node(typeof(C));
        internal override bool Test(Ctx x) => c.Test(x);
    }
    public class Exists<S> : Condition<Exists<S>>
    {
        internal override bool Test(Ctx x) => Query.For(typeof(S)).Run(x.G, x.P, x).Count > 0;
    }
    /// <summary>A foreign key: the child's field equals the parent's.</summary>
    public class KeyRelation<TChild, TParent> : Condition<KeyRelation<TChild, TParent>>
    {
        BqlNode c, p;
        internal override void Apply(Query q) { c = q.Node(typeof(TChild)); p = q.Node(typeof(TParent)); }
        internal override bool Test(Ctx x) => Eq(c.Value(x), p.Value(x));
    }

    /// <summary>A condition that chains on: <c>a.And&lt;b&gt;.Or&lt;c&gt;</c>.</summary>
    public abstract class Condition<TSelf> : BqlNode
    {
        public class And<C> : Condition<And<C>>
        {
            BqlNode l, r;
            internal override void Apply(Query q) { l = q.Node(typeof(TSelf)); r = q.Node(typeof(C)); }
            internal override bool Test(Ctx x) => l.Test(x) && r.Test(x);
        }
        public class Or<C> : Condition<Or<C>>
        {
            BqlNode l, r;
            internal override void Apply(Query q) { l = q.Node(typeof(TSelf)); r = q.Node(typeof(C)); }
            internal override bool Test(Ctx x) => l.Test(x) || r.Test(x);
        }
    }
}

namespace PX.Data.BQL
{
    public abstract class BqlField<TSelf> : IBqlField
    {
        public class IsEqual<O> : Condition<IsEqual<O>>
        {
            protected BqlNode L, R;
            internal override void Apply(Query q) { L = q.Node(typeof(TSelf)); R = q.Node(typeof(O)); }
            internal override bool Test(Ctx x) => Eq(L.Value(x), R.Value(x));
        }
        public class IsNotEqual<O> : IsEqual<O>
        {
            internal override bool Test(Ctx x) => L.Value(x) is object l && R.Value(x) is object r && !l.Equals(r);
        }
        public class IsNull : Condition<IsNull>
        {
            BqlNode f;
            internal override void Apply(Query q) => f = q.Node(typeof(TSelf));
            internal override bool Test(Ctx x) => f.Value(x) == null;
        }
        public class FromCurrent : Current<TSelf> { }
        public class Desc : OrderNode { internal override void Apply(Query q) => Keys.Add(((FieldNode)q.Node(typeof(TSelf)), true)); }
    }
    public abstract class BqlInt { public abstract class Field<T> : BqlField<T> { } public abstract class Constant<T> : BqlConstant { protected Constant(int v) : base(v) { } } }
    public abstract class BqlString { public abstract class Field<T> : BqlField<T> { } public abstract class Constant<T> : BqlConstant { protected Constant(string v) : base(v) { } } }
    public abstract class BqlBool { public abstract class Field<T> : BqlField<T> { } public abstract class Constant<T> : BqlConstant { protected Constant(bool v) : base(v) { } } }
    public abstract class BqlDecimal { public abstract class Field<T> : BqlField<T> { } }
    public abstract class BqlGuid { public abstract class Field<T> : BqlField<T> { } }
    public abstract class BqlDateTime { public abstract class Field<T> : BqlField<T> { } }
    public class True : BqlBool.Constant<True> { public True() : base(true) { } }
    public class False : BqlBool.Constant<False> { public False() : base(false) { } }
    public static class P
    {
        public class AsInt : BqlParameter { }
        public class AsString : BqlParameter { }
        public class AsBool : BqlParameter { }
    }
}

namespace PX.Data.BQL.Fluent
{
    public interface IFbqlJoin { internal void AddTo(Query q); }
    public class TypeArrayOf<T> { public class Empty { } }

    /// <summary>A fluent select: the main table and the joins so far; each step is a nested type.</summary>
    public class SelectFromBase<T, TJoins> : BqlNode where T : class, IBqlTable, new()
    {
        internal override void Apply(Query q) { q.From = typeof(T); q.AddJoins(typeof(TJoins)); }
        public class SingleTableOnly : SelectFromBase<T, TJoins> { }
        public class View : FbqlSelect<SelectFromBase<T, TJoins>, T>.View { public View(PXGraph graph) : base(graph) { } }
        public class InnerJoin<X> { public class On<C> : SelectFromBase<T, On<C>>, IFbqlJoin { void IFbqlJoin.AddTo(Query q) { q.AddJoins(typeof(TJoins)); q.Joins.Add(new JoinNode { Table = typeof(X), On = q.Node(typeof(C)) }); } } }
        public class LeftJoin<X> { public class On<C> : SelectFromBase<T, On<C>>, IFbqlJoin { void IFbqlJoin.AddTo(Query q) { q.AddJoins(typeof(TJoins)); q.Joins.Add(new JoinNode { Table = typeof(X), On = q.Node(typeof(C)), Left = true }); } } }
        public class Where<C> : BqlNode
        {
            internal override void Apply(Query q) { new SelectFromBase<T, TJoins>().Apply(q); q.Where = q.Node(typeof(C)); }
            public class View : FbqlSelect<Where<C>, T>.View { public View(PXGraph graph) : base(graph) { } }
            public class OrderBy<S> : BqlNode
            {
                internal override void Apply(Query q) { new Where<C>().Apply(q); q.Clause(q.Node(typeof(S))); }
                public class View : FbqlSelect<OrderBy<S>, T>.View { public View(PXGraph graph) : base(graph) { } }
            }
        }
    }
    public class SelectFrom<T> : SelectFromBase<T, TypeArrayOf<IFbqlJoin>.Empty> where T : class, IBqlTable, new() { }

    public class FbqlSelect<TCommand, T> where T : class, IBqlTable, new()
    {
        public class View : PXSelectBase<T>
        {
            public View(PXGraph graph) : base(graph) { }
            protected override Type Command => typeof(TCommand);
            public static PXResultset<T> Select(PXGraph graph, params object[] pars) => Run(graph, typeof(TCommand), pars);
        }
    }
}
