/*
 * Shows the tag's entry on the web portal at Global.portalUrl and lets the user register it,
 * change its details or upload its readings. Fragment3UpdateUi, run from OnCreateView, calls
 * CheckProduct when the device is online. CheckProduct queries the portal, then either marks the
 * form red for an unregistered tag or parses the reply into the edit fields, and it sets
 * Global.tagRegistered. The upload button calls RegisterProduct, which creates or changes the
 * portal entry depending on that flag, then calls CheckProduct with upload set so that uploadJson
 * posts the serialised tag. Portal replies are plain strings, compared whole or sliced between
 * marker texts.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.Widget;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using Android.Text;
using Android.Support.V4.App;
using Android.Views;
using ObsaTix;

namespace EvbeDor_fragments.Fragments
{
    public class Fragment3 : Android.Support.V4.App.Fragment
    {
        private TextView _sensID;
        private TextView _lastLoad;
        private TextView _memory;
        private TextView _urlLink;
        private Button _sendEmail;
        private Button _uploadData;
        private EditText _sensCustomer;
        private EditText _sensGroup;
        private EditText _sensName;
        private EditText _sensUrl;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        // inflate the fragment's layout
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // Use this to return your custom view for this Fragment
            View view = inflater.Inflate(Resource.Layout.fragment_3, null);

            _sensID = view.FindViewById<TextView>(Resource.Id.sensID);
            _lastLoad = view.FindViewById<TextView>(Resource.Id.vLastLoad);
            _memory = view.FindViewById<TextView>(Resource.Id.vMemory3);
            _urlLink = view.FindViewById<TextView>(Resource.Id.urlLink); 

            _sensCustomer = view.FindViewById<EditText>(Resource.Id.sensCustomer);
            _sensGroup = view.FindViewById<EditText>(Resource.Id.sensGroup);
            _sensName = view.FindViewById<EditText>(Resource.Id.sensName);
            _sensUrl = view.FindViewById<EditText>(Resource.Id.sensUrl);

            _sendEmail = view.FindViewById<Button>(Resource.Id.sendEmail);
            _sendEmail.Click += _sendEmail_Click;
            _uploadData = view.FindViewById<Button>(Resource.Id.uploadData);
            _uploadData.Click += _uploadData_Click;

            Fragment3UpdateUi();

            return view;
        }
        public static Fragment3 NewInstance()
        {
            return new Fragment3 { Arguments = new Bundle() };
        }

        public void Fragment3UpdateUi()
        {
            // When offline no portal check is made, so the edit fields and _lastLoad keep their
            // laid-out contents.
            bool hasInternet = Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
            if (hasInternet)
            {
                CheckProduct(EvbeDorApplication.Current.LastEvbeDorTag.Id, false);
            }

            _sensID.Text = EvbeDorApplication.Current.LastEvbeDorTag.Id;
            // Shows CountReceived here; replies from later uploads overwrite this text.
            _memory.Text = EvbeDorApplication.Current.LastEvbeDorTag.CountReceived.ToString();

            // The link is built around Global.sensUrl; LinkMovementMethod is needed for a tap to
            // open it.
            _urlLink.TextFormatted = Html.FromHtml("<a href=\"https://products.sensorportal.example/customer/?" + Global.sensUrl + "\">Check Your Sensors</a> ");
            _urlLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

        }

        /// <summary>
        /// Being async void it cannot be awaited; after the await it resumes on the UI context and
        /// writes the views directly.
        /// </summary>
        public async void CheckProduct(string prodID, bool upload)
        {
            string address = Global.portalUrl + "productCheck2.php?productId=" + prodID;

            WebClient wc = new WebClient();
            string downString;
            try
            {
                downString = await wc.DownloadStringTaskAsync(address);
            }
            catch (WebException)
            {
                // A network failure is mapped to the same text the portal may send, so both are
                // handled by one check below.
                downString = " No Connection ";
            }
            if (downString == " No Connection " || downString == " Query Failed ")
            {
                _lastLoad.Text = downString;
                return;
            }

            // Unregistered: the URL keeps Global.sensUrl, the other fields are cleared, and the
            // button offers registration.
            if (downString ==  " NotRegistered ")
            {
                _sensUrl.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ff9999"));
                _sensUrl.Text = Global.sensUrl;
                _sensCustomer.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ff9999"));
                _sensCustomer.Text = "";
                _sensName.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ff9999"));
                _sensName.Text = "";
                Global.tagRegistered = false;
                _uploadData.Text = "Register Sensor";
                _sensGroup.Text = "";
                return;
            }

            _uploadData.Text = "Upload Data";
            Global.tagRegistered = true;

            _sensUrl.SetBackgroundColor(Android.Graphics.Color.White);
            _sensCustomer.SetBackgroundColor(Android.Graphics.Color.White);
            _sensName.SetBackgroundColor(Android.Graphics.Color.White);

            // Each Substring starts after its marker (9 characters for "Customer:") and stops at
            // the next marker, e.g. "Customer:abc;SensorName:..." gives "abc"; each marker must be
            // followed by the one named here. Contact goes into _sensGroup.
            _sensCustomer.Text = downString.Substring(downString.IndexOf("Customer:") + 9, downString.IndexOf(";SensorName:") - downString.IndexOf("Customer:") - 9);
            _sensName.Text = downString.Substring(downString.IndexOf("SensorName:") + 11, downString.IndexOf(";Contact:") - downString.IndexOf("SensorName:") - 11);
            _sensGroup.Text = downString.Substring(downString.IndexOf("Contact:") + 8, 
                downString.IndexOf(";Comment:") - downString.IndexOf("Contact:") - 8);
            // Url runs to the reply's end minus its last character, e.g. "...;Url:xyz;" gives
            // "xyz".
            _sensUrl.Text = downString.Substring(downString.IndexOf("Url:") + 4, downString.Length - downString.IndexOf("Url:") - 5);

            // An empty portal URL keeps the current Global.sensUrl and flags the field red.
            if (_sensUrl.Text.Length > 0)
            {
                Global.sensUrl = _sensUrl.Text;
            }
            else
            {
                _sensUrl.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ff9999"));
                _sensUrl.Text = Global.sensUrl;
            }

            // Rebuilt because Global.sensUrl may have changed above.
            _urlLink.TextFormatted = Html.FromHtml("<a href=\"https://products.sensorportal.example/customer/?" + Global.sensUrl + "\">Check Your Sensors</a> ");

            // LastTimestamp (14 characters with its colon) is read as Unix seconds and shown in
            // UTC.
            DateTime dt =
                        DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                            downString.Substring(downString.IndexOf("LastTimestamp:") + 14, downString.IndexOf(";Url:") - downString.IndexOf("LastTimestamp:") - 14))).UtcDateTime;
            _lastLoad.Text = dt.ToString() + " UTC time";

            // The upload runs only after a check that got past the failure and unregistered
            // replies, so Global.tagRegistered is set to true first.
            if (upload)
            {
                Toast.MakeText(this.Activity, "Uploading, please hold on", ToastLength.Long).Show();
                uploadJson();
            }
        }

        public async void uploadJson()
        {
            // The whole tag is serialised with Json.NET and posted with a JSON content type.
            var jsonFormat = JsonConvert.SerializeObject(EvbeDorApplication.Current.LastEvbeDorTag);
            WebClient webClient = new WebClient();
            webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
            string returnString;
            try
            {
                returnString = await webClient.UploadStringTaskAsync(Global.portalUrl + "uploadDataExtra.php", jsonFormat);
            }
            catch (WebException)
            {
                returnString = " No Connection ";
            }
            // The portal's reply, or the no-connection text, is shown in the memory field and as a
            // toast.
            _memory.Text = returnString;
            Toast.MakeText(this.Activity, returnString, ToastLength.Long).Show();
        }

        async void _sendEmail_Click(object sender, EventArgs e)
        {
            // Sharing is offered only for a logging tag.
            if (EvbeDorApplication.Current.LastEvbeDorTag.IsLogging)
            {
                MainActivity mainActivity = new MainActivity();
                await mainActivity.ShareEmailAsync();
            }
        }
        void sendEmailHelp()
        {

        }

        async void _uploadData_Click(object sender, EventArgs e)
        {
            // The URL and customer must be non-empty; the inner test then also needs a name, while
            // the group may be empty.
            if (_sensUrl.Text.Length > 0 &  _sensCustomer.Text.Length > 0)
            {
                if (_sensCustomer.Text.Length > 0 & _sensName.Text.Length > 0)
                {
                    // The group field is sent as the contact and the fixed "Group2" as the
                    // comment.
                    await RegisterProduct(_sensID.Text, _sensCustomer.Text, _sensName.Text, _sensGroup.Text, "Group2", _sensUrl.Text);
                }
                else
                {
                    Toast.MakeText(this.Activity, "Customer, Name or Group EMPTY", ToastLength.Long).Show();
                    _memory.Text = "No UpLoad: Customer, Name or Group EMPTY";
                    return;
                }
                // Checks again with upload set, so the form refreshes and the readings are posted
                // after registering.
                CheckProduct(_sensID.Text, true);
            }
            else
            {
                Toast.MakeText(this.Activity, "Customer, Name or Group EMPTY", ToastLength.Long).Show();
                _memory.Text = "No UpLoad: Customer, Name or Group EMPTY";
            }

        }

        public async Task RegisterProduct(string prodID, string prodCustomer, string prodName, string contact, 
            string comment, string givenUrl)
        {
            string act = "Change";
            // The flag comes from the last CheckProduct; an unregistered tag is created, a
            // registered one changed.
            if (!Global.tagRegistered) { act = "Create"; }

            // User values are escaped with Uri.EscapeDataString, with null sent as empty;
            // productId is inserted unescaped.
            string address = Global.portalUrl + "createProduct4.php?productId=" + prodID + "&givenCustomer=" + Uri.EscapeDataString(prodCustomer ?? "") + "&givenName=" +
                Uri.EscapeDataString(prodName ?? "") + "&givenContact=" + Uri.EscapeDataString(contact ?? "") + "&givenComment=" + Uri.EscapeDataString(comment ?? "") + "&givenFormat= th&givenUrl=" + Uri.EscapeDataString(givenUrl ?? "") + "&givenAction=" + act;

            WebClient wc = new WebClient();
            string s;
            try
            {
                s = await wc.DownloadStringTaskAsync(address);
            }
            catch (WebException)
            {
                // This failure text has no leading space, matching the test below.
                s = "No Connection ";
            }
            // Failure replies are not shown; any other reply goes to the memory field and a toast.
            if (s != "No Connection " & s != "Query Failed")
            {
                _memory.Text = s;
                Toast.MakeText(this.Activity, s, ToastLength.Long).Show();
            }
        }
    }
}
