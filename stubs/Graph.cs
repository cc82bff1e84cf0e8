// Stand-in for the host ERP framework (PX.Data graphs): not the real framework. Graphs with their
// extensions, views, actions, events, dialogs and overrides, and the small services the package calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PX.Data.BQL;

namespace PX.Data
{
    public class AccessInfo : PXBqlTable, IBqlTable
    {
        public abstract class userName : BqlString.Field<userName> { }
        public string UserName { get; set; }
        public int? BranchID { get; set; }
        public DateTime? BusinessDate { get; set; }
    }

    public class PXGraph
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        readonly List<PXGraphExtension> extensions = new();
        readonly List<(string Dac, string Kind, string Field, object Target, MethodInfo M)> handlers = new();
        readonly Dictionary<(string, string, string), Action<PXCache, PXEventArgs>> chains = new();

        /// <summary>The session: user name, branch and business date.</summary>
        public AccessInfo Accessinfo { get; } = new AccessInfo { UserName = "admin", BranchID = 1, BusinessDate = DateTime.Today };
        public object UID { get; } = Guid.NewGuid();
        public PXCacheCollection Caches { get; }
        public PXActionCollection Actions { get; }
        public bool IsDirty => Caches.All.Any(c => c.IsDirty);
        internal List<PXSelectBase> Views { get; } = new();

        public PXGraph() { Caches = new PXCacheCollection(this); Actions = new PXActionCollection(this); }

        public static T CreateInstance<T>() where T : PXGraph, new()
        {
            var g = new T();
            g.Wire(g, typeof(PXGraph));
            foreach (var t in Plugins.Types.Where(t => !t.IsAbstract && typeof(PXGraphExtension).IsAssignableFrom(t)
                && t.BaseType.GetGenericArguments()[0].IsAssignableFrom(typeof(T)) && Plugins.Active(t)))
            {
                var ext = (PXGraphExtension)Activator.CreateInstance(t);
                ext.Graph = g;
                g.extensions.Add(ext);
                g.Wire(ext, typeof(PXGraphExtension));
            }
            return g;
        }
        public static T CreateInstance<T>(string screenID) where T : PXGraph, new() => CreateInstance<T>();
        public T GetExtension<T>() where T : PXGraphExtension => extensions.OfType<T>().FirstOrDefault();

        /// <summary>Creates the view and action fields of the graph or an extension and collects its handlers.</summary>
        void Wire(object owner, Type stop)
        {
            foreach (var f in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(PXSelectBase).IsAssignableFrom(f.FieldType))
                {
                    var v = (PXSelectBase)Activator.CreateInstance(f.FieldType, this);
                    v.Name = f.Name;
                    Views.Add(v);
                    f.SetValue(owner, v);
                }
                else if (typeof(PXAction).IsAssignableFrom(f.FieldType))
                {
                    var a = (PXAction)Activator.CreateInstance(f.FieldType);
                    a.Graph = this; a.Name = f.Name;
                    Actions.Add(a);
                    f.SetValue(owner, a);
                }
            }
            var types = new List<Type>();
            for (var t = owner.GetType(); t != stop && t != null; t = t.BaseType) types.Insert(0, t);
            foreach (var m in types.SelectMany(t => t.GetMethods(All)))
            {
                var ps = m.GetParameters();
                if (m.Name == "_" && ps.Length > 0 && typeof(Events.Args).IsAssignableFrom(ps[0].ParameterType))
                {
                    var pt = ps[0].ParameterType; var args = pt.GetGenericArguments();
                    string kind = pt.Name.Split('`')[0];
                    bool fieldOnly = args.Length == 1 && typeof(IBqlField).IsAssignableFrom(args[0]);
                    handlers.Add((fieldOnly ? Dac.TableOf(args[0]).Name : args[0].Name, kind,
                        fieldOnly ? Dac.Name(args[0]) : args.Length == 2 ? Dac.Name(args[1]) : null, owner, m));
                }
                else if (ps.Length == 2 && ps[0].ParameterType == typeof(PXCache) && m.Name.Split('_') is { Length: 2 or 3 } n)
                    handlers.Add((n[0], n[^1], n.Length == 3 ? n[1] : null, owner, m));
            }
        }

        /// <summary>The graph's handlers, then each extension's; one with a delegate parameter gets and replaces those before it.</summary>
        internal Action<PXCache, PXEventArgs> Handler(string dac, string kind, string field)
        {
            if (chains.TryGetValue((dac, kind, field), out var chain)) return chain;
            foreach (var h in handlers.Where(h => h.Dac == dac && h.Kind == kind && string.Equals(h.Field, field, StringComparison.OrdinalIgnoreCase)))
            {
                var prev = chain; var ps = h.M.GetParameters();
                if (ps[0].ParameterType == typeof(PXCache))
                    chain = (c, a) => { prev?.Invoke(c, a); Call(h.M, h.Target, c, a); };
                else chain = (c, a) =>
                {
                    var e = (Events.Args)Activator.CreateInstance(ps[0].ParameterType);
                    e.Cache = c; e.A = a;
                    if (ps.Length == 2) Call(h.M, h.Target, e, Delegate.CreateDelegate(ps[1].ParameterType, new Relay { Next = prev }, typeof(Relay).GetMethod(nameof(Relay.Run))));
                    else { prev?.Invoke(c, a); Call(h.M, h.Target, e); }
                };
            }
            return chains[(dac, kind, field)] = chain;
        }
        class Relay { public Action<PXCache, PXEventArgs> Next; public void Run(PXCache c, PXEventArgs a) => Next?.Invoke(c, a); }

        internal static object Call(MethodInfo m, object target, params object[] args) => m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        /// <summary>Runs an extension's [PXOverride] method of this name, handing it the base; else the base.</summary>
        protected object Override(string name, Delegate core, params object[] args)
        {
            foreach (var ext in Enumerable.Reverse(extensions))
                if (ext.GetType().GetMethod(name) is { } m && m.GetCustomAttribute<PXOverrideAttribute>() != null)
                    return Call(m, ext, args.Append(Delegate.CreateDelegate(m.GetParameters()[^1].ParameterType, core.Target, core.Method)).ToArray());
            return Call(core.Method, core.Target, args);
        }

        /// <summary>The action delegate named as the action, ignoring case: an extension's before the graph's.</summary>
        internal (object, MethodInfo) ActionDelegate(string name)
        {
            foreach (var o in Enumerable.Reverse(extensions).Cast<object>().Append(this))
                if (o.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(m =>
                    string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().FirstOrDefault()?.ParameterType == typeof(PXAdapter)) is { } found)
                    return (o, found);
            throw new PXException("No delegate for the action " + name);
        }

        internal virtual void CurrentChanged(PXCache cache) { }
        public virtual void Persist() => Override(nameof(Persist), (Action)PersistCore);
        protected virtual void PersistCore()
        {
            foreach (var c in Caches.All) c.RaiseRowPersisting();
            foreach (var c in Caches.All) c.Persist();
        }
        public void Clear() { foreach (var c in Caches.All) c.Clear(); }
    }

    public class PXGraph<TGraph> : PXGraph where TGraph : PXGraph { }

    public abstract class PXGraphExtension { internal PXGraph Graph; }
    public abstract class PXGraphExtension<TGraph> : PXGraphExtension where TGraph : PXGraph { public TGraph Base => (TGraph)Graph; }

    public class PXCacheCollection
    {
        readonly PXGraph graph;
        readonly List<PXCache> caches = new();
        internal PXCacheCollection(PXGraph graph) { this.graph = graph; }
        internal IEnumerable<PXCache> All => caches.ToList();
        public PXCache this[Type t] => caches.FirstOrDefault(c => c.GetItemType() == t) ?? Add((PXCache)Activator.CreateInstance(typeof(PXCache<>).MakeGenericType(t), graph));
        PXCache Add(PXCache c) { caches.Add(c); return c; }
    }

    public class PXActionCollection
    {
        readonly List<PXAction> actions = new();
        readonly PXGraph graph;
        internal PXActionCollection(PXGraph graph) { this.graph = graph; }
        internal void Add(PXAction a) => actions.Add(a);
        public PXAction this[string name] => actions.First(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        public void PressSave() => graph.Persist();
    }

    public class PXAdapter
    {
        readonly PXSelectBase view;
        public PXAdapter(PXSelectBase view) { this.view = view; }
        public bool MassProcess { get; set; }
        public bool ExternalCall { get; set; }
        public object[] Arguments { get; set; } = new object[0];
        public List<object> Rows { get; set; }
        public IEnumerable Get() => MassProcess ? Rows : view?.CurrentRow is object r ? new[] { r } : new object[0];
        public IEnumerable<T> Get<T>() => Get().OfType<T>();
    }

    public class PXAction
    {
        public PXGraph Graph { get; internal set; }
        public string Name { get; internal set; }
        /// <summary>As the user presses it on the screen.</summary>
        public IEnumerable Press() => Press(new PXAdapter(Graph.Views.FirstOrDefault(v => v.ItemType == ItemType)) { ExternalCall = true });
        public virtual IEnumerable Press(PXAdapter adapter)
        {
            var (target, m) = Graph.ActionDelegate(Name);
            var args = m.GetParameters().Select((p, i) => i == 0 ? adapter : i <= adapter.Arguments.Length ? adapter.Arguments[i - 1] : null).ToArray();
            var result = (IEnumerable)PXGraph.Call(m, target, args);
            if (result != null) foreach (var _ in result) { }
            return result;
        }
        internal virtual Type ItemType => null;
    }
    public class PXAction<T> : PXAction where T : class { internal override Type ItemType => typeof(T); }
    public class PXSave<T> : PXAction<T> where T : class { public override IEnumerable Press(PXAdapter a) { Graph.Persist(); return a.Get(); } }
    public class PXCancel<T> : PXAction<T> where T : class { public override IEnumerable Press(PXAdapter a) { Graph.Clear(); return a.Get(); } }
    public class PXInsert<T> : PXAction<T> where T : class { public override IEnumerable Press(PXAdapter a) { Graph.Caches[typeof(T)].Insert(null); return a.Get(); } }

    public enum WebDialogResult { None, OK, Cancel, Yes, No }
    public enum MessageButtons { OK, OKCancel, YesNo }
    public enum MessageIcon { None, Warning, Question }
    public class PXView { public WebDialogResult Answer { get; set; } }

    public abstract class PXSelectBase
    {
        public PXGraph Graph { get; protected set; }
        public string Name { get; internal set; }
        public PXView View { get; } = new();
        internal abstract Type ItemType { get; }
        internal abstract object CurrentRow { get; }
    }

    public class PXSelectBase<T> : PXSelectBase where T : class, IBqlTable, new()
    {
        public PXSelectBase(PXGraph graph) { Graph = graph; }
        internal override Type ItemType => typeof(T);
        internal override object CurrentRow => Current;
        protected virtual Type Command => null;
        public PXCache Cache => Graph.Caches[typeof(T)];
        public virtual T Current { get => (T)Cache.Current; set => Cache.Current = value; }
        public T Insert(T row) => (T)Cache.Insert(row);
        public T Update(T row) => (T)Cache.Update(row);
        public T Delete(T row) => (T)Cache.Delete(row);
        public virtual PXResultset<T> Select(params object[] pars) => Run(Graph, Command, pars);
        public T SelectSingle(params object[] pars) => Select(pars).TopFirst;
        public T[] SelectMain(params object[] pars) => Select(pars).FirstTableItems.ToArray();
        protected static PXResultset<T> Run(PXGraph graph, Type command, object[] pars) =>
            new(Query.For(command).Run(graph, pars).Select(c => (T)c.Rows[typeof(T)]));

        /// <summary>Returns the view's answer; while there is none it throws the question for the host to show.</summary>
        public WebDialogResult Ask(string title, string message, MessageButtons buttons, MessageIcon icon) =>
            View.Answer != WebDialogResult.None ? View.Answer : throw new PXDialogRequiredException(title, message);
        public WebDialogResult AskExt(bool refresh = false) => Ask(Name, null, MessageButtons.OKCancel, MessageIcon.None);
    }

    public class PXSelect<T> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        protected override Type Command => typeof(PXSelect<T>);
    }
    public class PXSelect<T, W> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        protected override Type Command => typeof(PXSelect<T, W>);
        public static PXResultset<T> Select(PXGraph graph, params object[] pars) => Run(graph, typeof(PXSelect<T, W>), pars);
    }
    public class PXSelect<T, W, O> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        protected override Type Command => typeof(PXSelect<T, W, O>);
    }
    public class PXSelectJoin<T, J, W> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXSelectJoin(PXGraph graph) : base(graph) { }
        protected override Type Command => typeof(PXSelectJoin<T, J, W>);
        public static PXResultset<T> Select(PXGraph graph, params object[] pars) => Run(graph, typeof(PXSelectJoin<T, J, W>), pars);
    }
    /// <summary>Its row is held by the view and never saved.</summary>
    public class PXFilter<T> : PXSelectBase<T> where T : class, IBqlTable, new()
    {
        public PXFilter(PXGraph graph) : base(graph) { }
        public override T Current { get => (T)(Cache.Current ??= new T()); set => Cache.Current = value; }
        public override PXResultset<T> Select(params object[] pars) => new(new[] { Current });
    }
    public class PXFilteredProcessing<T, TFilter> : PXSelect<T> where T : class, IBqlTable, new() where TFilter : class, IBqlTable, new()
    {
        public PXFilteredProcessing(PXGraph graph) : base(graph) { }
        public string WorkflowAction { get; private set; }
        public object[] Parameters { get; private set; }
        public void SetProcessWorkflowAction(string action, params object[] parameters) { WorkflowAction = action; Parameters = parameters; }
    }

    public class PXException : Exception { public PXException(string message) : base(message) { } }
    public enum PXErrorLevel { Warning, Error }
    public class PXSetPropertyException : PXException
    {
        /// <summary>
        /// The row and the error level are dropped in this stub, so the message is all the
        /// exception carries, whereas the framework's exception keeps its error level.
        /// </summary>
        public PXSetPropertyException(object row, string message, PXErrorLevel level) : base(message) { }
    }
    public class PXRowPersistingException : PXException { public PXRowPersistingException(string fieldName, object value, string message) : base(fieldName + ": " + message) { } }
    /// <summary>A question the host shows; it asks again once the view's answer is set.</summary>
    public class PXDialogRequiredException : PXException
    {
        public string Title { get; }
        public PXDialogRequiredException(string title, string message) : base(message) { Title = title; }
    }
    public class PXBaseRedirectException : PXException
    {
        public enum WindowMode { Same, NewWindow }
        public PXBaseRedirectException(string message) : base(message) { }
    }
    public class PXRedirectRequiredException : PXBaseRedirectException
    {
        public string Url { get; }
        public PXGraph Graph { get; }
        public PXRedirectRequiredException(string url, PXGraph graph, WindowMode mode, string message) : base(message) { Url = url; Graph = graph; }
    }

    /// <summary>Runs the work at once on the caller's thread.</summary>
    public static class PXLongOperation
    {
        /// <summary>
        /// The work runs at once on the caller's thread, so any exception it throws reaches the
        /// caller directly; the framework instead starts the work as a long operation in the
        /// background and returns before it ends.
        /// </summary>
        public static void StartOperation(PXGraph graph, Action work) => work();
        /// <summary>
        /// Does nothing in this stub, because no work is left running; the framework's call waits
        /// for the long operation to finish.
        /// </summary>
        public static void WaitCompletion(object key) { }
    }
    /// <summary>
    /// Writes only to standard error in this stub, whereas the framework writes the message to its
    /// trace log.
    /// </summary>
    public static class PXTrace { public static void WriteError(string message) => Console.Error.WriteLine(message); }
    /// <summary>
    /// The screen ID is ignored and Dispose does nothing in this stub, whereas the framework's
    /// scope sets the screen ID for the code run inside it.
    /// </summary>
    public class PXScreenIDScope : IDisposable { public PXScreenIDScope(string screenID) { } public void Dispose() { } }
    public class PXSiteMapNode { public string Url { get; init; } }
    public class PXSiteMap
    {
        public static PXSiteMap Provider { get; } = new();
        /// <summary>
        /// Builds a node for any screen ID in this stub, so the result is never null, whereas the
        /// framework gives null for a screen the site map does not hold.
        /// </summary>
        public PXSiteMapNode FindSiteMapNodeByScreenID(string screenID) => new() { Url = "~/Main?ScreenId=" + screenID };
    }
}
