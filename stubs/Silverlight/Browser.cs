// Stand-in for Silverlight's System.Windows.Browser: the HTML bridge. Every call goes to the web
// page that the host program provides (IBrowserPage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace System.Windows.Browser
{
    // The web page around the plug-in; the host program provides it.
    public interface IBrowserPage
    {
        IDictionary<string, string> QueryString { get; }
        bool HasElement(string id);
        void SetStyleAttribute(string id, string name, string value);
        object Invoke(string function, object[] args);
        void Navigate(Uri uri, string target);
        object Eval(string code);
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute { }

    public static class HtmlPage
    {
        public static IBrowserPage Page { get; set; }
        public static bool IsEnabled { get { return Page != null; } }
        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static HtmlDocument Document { get; } = new HtmlDocument();

        // Objects the page's script may call, by name.
        public static Dictionary<string, object> ScriptableObjects { get; } = new Dictionary<string, object>();

        public static void RegisterScriptableObject(string scriptKey, object instance) { ScriptableObjects[scriptKey] = instance; }
    }

    public class HtmlEventArgs : EventArgs
    {
        public void StopPropagation() { }
        public void PreventDefault() { }
    }

    public class HtmlObject
    {
        public bool AttachEvent(string eventName, EventHandler<HtmlEventArgs> handler) { return true; }
    }

    public class HtmlWindow : HtmlObject
    {
        public object Invoke(string name, params object[] args) { return HtmlPage.Page.Invoke(name, args); }
        public void Navigate(Uri navigateToUri) { HtmlPage.Page.Navigate(navigateToUri, null); }
        public void Navigate(Uri navigateToUri, string target) { HtmlPage.Page.Navigate(navigateToUri, target); }
        public object Eval(string code) { return HtmlPage.Page.Eval(code); }
    }

    public class HtmlDocument : HtmlObject
    {
        public IDictionary<string, string> QueryString { get { return HtmlPage.Page.QueryString; } }
        public HtmlElement GetElementById(string id) { return HtmlPage.Page.HasElement(id) ? new HtmlElement(id) : null; }
    }

    public class HtmlElement : HtmlObject
    {
        public string Id { get; private set; }
        internal HtmlElement(string id) { Id = id; }
        public void SetStyleAttribute(string name, string value) { HtmlPage.Page.SetStyleAttribute(Id, name, value); }
    }

    // A script value handed over by the page: an object (IDictionary<string, object>) or an array (IList).
    public class ScriptObject
    {
        readonly object value;
        public ScriptObject(object value) { this.value = value; }

        static object Wrap(object v) { return v is IDictionary<string, object> || v is IList ? new ScriptObject(v) : v; }

        public object GetProperty(string name)
        {
            var dict = value as IDictionary<string, object>;
            object v;
            if (dict != null) return dict.TryGetValue(name, out v) ? Wrap(v) : null;
            int index;
            return int.TryParse(name, out index) ? GetProperty(index) : null;
        }

        public object GetProperty(int index)
        {
            var list = value as IList;
            if (list != null) return index < list.Count ? Wrap(list[index]) : null;
            return GetProperty(index.ToString());
        }

        // As Silverlight does it: the script value goes through JSON to T; to object, a script
        // object comes back as a dictionary of its fields and an array as a list.
        public T ConvertTo<T>()
        {
            if (typeof(T) == typeof(object)) return (T)value;
            var result = (IList)Activator.CreateInstance(typeof(T));
            var itemType = typeof(T).GetGenericArguments()[0];
            foreach (var v in (IList)value) result.Add(Convert.ChangeType(v, itemType, Globalization.CultureInfo.InvariantCulture));
            return (T)result;
        }
    }

    public static class HttpUtility
    {
        public static string HtmlEncode(string html) { return WebUtility.HtmlEncode(html); }
    }
}
