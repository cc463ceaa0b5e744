/*
 * Runs a payment flow and builds small JSON texts. XsollaSDK pushes a blocking HUD page, creates a
 * controller from a prefab, fetches a fresh token in a coroutine and opens the payment page with
 * it, popping the blocker on success, error or a null token. The node classes form a tree whose
 * ToString calls recurse, each object entry written as a quoted key followed by the child node's
 * own text.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Xsolla
{
    public class XsollaSDK : MonoBehaviour
    {
        public bool isSandbox;
        public CCPayment payment;

        /// <summary>
        /// Written only by SetToken and read by getToken; InitPaystation and the fresh-token path
        /// take their token as a parameter instead.
        /// </summary>
        private string token;

        public XsollaSDK()
        {
        }

        public string getToken()
        {
            return token;
        }
		
		/// <summary>
		/// Appends the token and the sandbox flag to the fixed sandbox address, opens it with
		/// Application.OpenURL and returns the same URL; the parameter hides the token field.
		/// </summary>
		public string InitPaystation(string token)
		{
			string url_begin = "https://sandbox-secure.xsolla.com/paystation2/?access_token="+token;
			string url_end = "&sandbox=true";
			string url = url_begin+url_end;
			Application.OpenURL(url);
			return url;
		}

        public void CreatePaymentForm()
        {
            // The blocker stays on screen until the OK or error handler, or a missing token, pops it,
            // so each path must pop exactly once.
            FApp.HUD.PushPage(FApp.HUD.PageBlocker, true, false);

            // A new prefab instance per call, so each call subscribes its handlers to a fresh
            // controller rather than stacking them on one.
            XsollaPaystationController formController = GetPaystationController();

            formController.OkHandler += (status) =>
            {
                FApp.HUD.PopPage(FApp.HUD.PageBlocker);
                FApp.HUD.OpenOkDialog("OK", status.ToString());
            };

            formController.ErrorHandler += (error) =>
            {
                FApp.HUD.PopPage(FApp.HUD.PageBlocker);
                FApp.HUD.OpenOkDialog("Error", error.ToString());
            };
			
			StartCoroutine(XsollaJsonGenerator.FreshToken(token => SetTokenAndLaunch(formController, token)));
        }
		
        /// <summary>
        /// A null token leaves the payment page unopened, so this branch pops the blocker itself;
        /// otherwise popping is left to the controller's OK and error handlers.
        /// </summary>
        private void SetTokenAndLaunch(XsollaPaystationController controller, string token)
        {
            if (token != null)
            {
                controller.OpenPaystation(token, true);
            }
            else
            {
                FApp.HUD.PopPage(FApp.HUD.PageBlocker);
            }
        }
		
        private void LaunchXSolla(string token)
        {
            if (token != null)
            {
                InitPaystation(token);
            }
        }

        // Creates form with args from CCPayment component which was attached to the button (View in Inspector).
        public void DirectPayment(CCPayment payment)
        {
            payment.InitPaystation();
        }

        public void SetToken(string s)
        {
            token = s;
        }

        public void SetSandbox(bool b)
        {
            isSandbox = b;
        }

        private XsollaPaystationController GetPaystationController()
        {
            // The prefab is loaded from a Resources folder at Prefabs/XsollaPaystation, and the
            // controller must sit on its root object, since GetComponent looks only there.
            GameObject go = Instantiate(Resources.Load("Prefabs/XsollaPaystation")) as GameObject;
            XsollaPaystationController formController = go.GetComponent<XsollaPaystationController>();
            return formController;
        }
    }

    /// <summary>
    /// Empty base so object-node values can hold any node kind; each subclass supplies its JSON
    /// text through ToString.
    /// </summary>
    public abstract class XsollaJsonGeneratorNode
    {
    }

    public class XsollaJsonGeneratorObjectNode : XsollaJsonGeneratorNode
    {
        /// <summary>
        /// One entry per name: Dictionary.Add throws on a duplicate name, so each key can be added
        /// only once per object.
        /// </summary>
        public Dictionary<string, object> Obj = new Dictionary<string, object>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // n counts written entries so a comma precedes every entry but the first: an empty
            // object gives {}, one entry gives {"a":1}, and each further entry adds a leading
            // comma.
            int n = 0;
            foreach (var e in Obj)
            {
                if (n > 0)
                {
                    sb.Append(",");
                }

                sb.Append("\"" + e.Key + "\":");
                sb.Append(e.Value.ToString());
                ++n;
            }
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Unlike the other Add methods this returns the new child, not this, so calls chained
        /// after it fill the nested object: AddObj("x").AddInt("n", 2) renders "x":{"n":2}.
        /// </summary>
        public XsollaJsonGeneratorObjectNode AddObj(string name)
        {
            var node = new XsollaJsonGeneratorObjectNode();
            Obj.Add(name, node);

            return node;
        }

        public XsollaJsonGeneratorObjectNode AddBool(string name, bool val)
        {
            var node = new XsollaJsonGeneratorBoolNode(val);
            Obj.Add(name, node);
            return this;
        }

        public XsollaJsonGeneratorObjectNode AddInt(string name, int val)
        {
            var node = new XsollaJsonGeneratorIntNode(val);
            Obj.Add(name, node);
            return this;
        }

        public XsollaJsonGeneratorObjectNode AddFloat(string name, float val)
        {
            var node = new XsollaJsonGeneratorFloatNode(val);
            Obj.Add(name, node);
            return this;
        }

        public XsollaJsonGeneratorObjectNode AddString(string name, string val)
        {
            // A null string is stored as empty, so it renders as a quoted empty string "" and
            // never as JSON null.
            if (val == null)
            {
                val = string.Empty;
            }

            var node = new XsollaJsonGeneratorStringNode(val);
            Obj.Add(name, node);
            return this;
        }
    }

    public class XsollaJsonGeneratorBoolNode : XsollaJsonGeneratorNode
    {
        public bool Val;

        public XsollaJsonGeneratorBoolNode(bool v)
        {
            Val = v;
        }

        public override string ToString()
        {
            return Val ? "true" : "false";
        }
    }

    public class XsollaJsonGeneratorIntNode : XsollaJsonGeneratorNode
    {
        public int Val;

        public XsollaJsonGeneratorIntNode(int v)
        {
            Val = v;
        }

        public override string ToString()
        {
            return Val.ToString();
        }
    }

    public class XsollaJsonGeneratorFloatNode : XsollaJsonGeneratorNode
    {
        public float Val;

        public XsollaJsonGeneratorFloatNode(float v)
        {
            Val = v;
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator, so 1.5f renders as 1.5 even
            // where the current culture uses a comma.
            return Val.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class XsollaJsonGeneratorStringNode : XsollaJsonGeneratorNode
    {
        public string Val;

        public XsollaJsonGeneratorStringNode(string v)
        {
            Val = v;
        }

        public override string ToString()
        {
            return string.Format("\"{0}\"", Escape(Val));
        }

        private static string Escape(string s)
        {
            if (s == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u" + ((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
