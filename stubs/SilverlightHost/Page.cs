// Stand-in for the web page around the plug-in: the query string, the sign-in panel elements,
// the script functions the game calls through HtmlPage.Window.Invoke (computed for real where
// they compute; the messenger toolkit and the previous version's track store as plain
// stand-ins), Navigate and Eval. Every call is printed.
using System.Text;
using System.Text.Json;
using System.Windows.Browser;

namespace SilverlightHost
{
    public class Page : IBrowserPage
    {
        public TextWriter Output = Console.Out;
        public string FlashTracksFile;
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();

        public bool HasElement(string id) { return id == "signInPanel" || id == "signInClose"; }

        public void SetStyleAttribute(string id, string name, string value)
        {
            Output.WriteLine("page: #" + id + " style " + name + "=" + value);
        }

        public void Navigate(Uri uri, string target)
        {
            Output.WriteLine("page: Navigate " + uri + (target != null ? " (" + target + ")" : ""));
        }

        public object Eval(string code)
        {
            Output.WriteLine("page: Eval " + code);
            return null;
        }

        public object Invoke(string function, object[] args)
        {
            object result = Call(function, args.Select(a => a as string ?? Convert.ToString(a)).ToArray());
            bool quiet = function == "rc4Encrypt" || function == "str_md5" || function == "hexEncode" || function == "hexDecode";
            if (!quiet) Output.WriteLine("page: " + function + "(" + string.Join(", ", args) + ")");
            return result;
        }

        object Call(string function, string[] a)
        {
            switch (function)
            {
                case "rc4Encrypt": return PageFunctions.Rc4Encrypt(a[0], a[1]);
                case "str_md5": return PageFunctions.StrMd5(a[0]);
                case "hexEncode": return PageFunctions.HexEncode(a[0]);
                case "hexDecode": return Encoding.Latin1.GetString(Convert.FromHexString(a[0]));
                // The messenger toolkit (a sign-in and chat service): it is only told what to send.
                case "SLtoJS_PrepareConversation":
                case "SLtoJS_AddMessage": return null;
                // The previous version's track store: the tracks of the --flash-tracks file.
                case "SLtoFL_GetTrackList": return new ScriptObject(FlashTracks().Keys.Cast<object>().ToList());
                case "SLtoFL_GetTrackListData": return new ScriptObject(FlashTracks()[a[0]]);
                default: throw new InvalidOperationException("the page has no function " + function);
            }
        }

        Dictionary<string, object> FlashTracks()
        {
            if (FlashTracksFile == null) return new Dictionary<string, object>();
            using var doc = JsonDocument.Parse(File.ReadAllText(FlashTracksFile));
            return (Dictionary<string, object>)FromJson(doc.RootElement);
        }

        static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                default: return e.GetString();
            }
        }
    }
}
