/*
 * Shows a fixed privacy policy as an HTML page through the view's web view. The constructor only
 * sets the title. `PrivacyPolicy` returns one constant HTML document. `WebViewSource` wraps that
 * markup in an `HtmlWebViewSource`, and the page's web view binds to it. No data is loaded, and no
 * state changes after construction.
 */
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Class responsible for providing Binding context for view.
    /// </summary>
    public class PrivacyPolicyViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="page">Page for which this view model should be bind.</param>
        public PrivacyPolicyViewModel(BaseContentPage page) : base(page)
        {
            // Sets the title inherited from the base view model. This is the only value the
            // constructor sets beyond what the base constructor does with `page`.
            Title = "Privacy Policy";
        }

        /// <summary>
        /// Read-only, with no backing field or setter. The content is a compile-time constant
        /// literal, so every read returns the same interned string and never needs a
        /// property-changed notification.
        /// </summary>
        public string PrivacyPolicy
        {
            // Any wording change to the policy is made in the literal below. No other source feeds
            // this text.
            get
            {
                // This is a verbatim string, so each `""` inside it stands for one `"` character
                // in the HTML attributes. Writing a single quote mark would end the literal. The
                // markup has no head or stylesheet. All styling is inline: a font element for face
                // and colour, `small` around every paragraph and list item, and `align="justify"`
                // on the opening paragraphs. Headings are `h4` elements separated by `br` tags. A
                // styling change therefore has to be repeated across the elements inside this
                // string.
                return @"<html><body>
<font face=""Arial, Helvetica, sans-serif"" color=""#000000"">
<p align=""justify""><small>Your privacy is important to Galdarix Systems (“Galdarix”, “we” or “us”). We have developed a privacy policy (“Privacy Policy”) that covers how we collect, use, disclose, transfer, and store your information when you purchase, download, install, register with, access, or use the GaldarixResident application (“GaldarixResident”).</small></p>

<p align=""justify""><small>This Privacy Policy applies only to information that we collect through GaldarixResident, in e-mail, text and other electronic communications sent through GaldarixResident.  Please read this Privacy Policy carefully.  If you do not agree with our policies and practices, do not download, install, register with, access, or use GaldarixResident.</small></p>

<p align=""justify""><small>By using GaldarixResident, or its services, features, and content (the “Service” or “Services”), you consent to the collection and use of information that you provide us in accordance with this Privacy Policy.  We do update this Privacy Policy from time to time so please review this Privacy Policy regularly. Your continued use of GaldarixResident will be deemed your agreement with and acceptance of any changes to our Privacy Policy. If you do not agree with or accept the changes, then you should stop using GaldarixResident and you should notify us that you do not want your information used in accordance with the changes.</small></p>

<p align=""justify""><small>This Privacy Policy does not apply to the practices of third parties that we do not own or control, or to individuals that we do not employ or manage.  This Privacy Policy does not apply to information that we collect offline or through any other applications or websites and does not apply to any information you provide to or is collected by any third party.</small></p>

<h4>Collection and Use of Personal Information</h4>

<p><small>Personal information is data that can be used to identify or contact a single person.</small></p>

<p><small>You may be asked to provide your personal information anytime you are in contact with Galdarix or a Galdarix affiliated company.  You are not required to provide the personal information that we have requested, but, if you chose not to do so, in many cases we will not be able to provide you with our products or services or respond to any queries you may have.  We may also automatically collect your information and data through your use of GaldarixResident and the Services.</small></p>

<p><small>In operating GaldarixResident, we may collect and process the following data about you:</small></p>

<br />
<h4>A.  Information you provide directly to us: </h4>
<ul>
<li><small>By creating a GaldarixResident account (for example, your name, password, PIN, mobile phone number, business e-mail address, and photograph); </small></li>
<li><small>By filling in forms on GaldarixResident (for example, to contact us, you may be asked to provide your name, e-mail address, phone number, and PIN); </small></li>
<li><small>By communicating with GaldarixResident or Galdarix for any reason (for example, service-related emails, like account verification, security and updates).</small></li>
</ul>

<br />
<h4>B.  Information that we collect through your use of GaldarixResident or the Services: </h4>
<ul>
<li><small>Usage Details. When you access and use the App, we may automatically collect certain details of your access to and use of the App, including traffic data, location data, logs and other communication data and the resources that you access and use on or through the App. </small></li>
<li><small>Device Information. We may collect information about your mobile device and internet connection, including the device’s unique device identifier, operating system, browser type, mobile network information and the device's telephone number.</small></li>
<li><small>Location Information. GaldarixResident collects real-time information about the location of your device through GPS, WiFi, IP address, Bluetooth services or wireless network triangulation in order to obtain your location to provide the Services. For more information, please see <b>Location-Based Services</b> below.</small></li>
<li><small>We may collect other information such as occupation, zip code, area code and the time zone where GaldarixResident is used so that we can better understand customer behavior and improve our products and services.</small></li>
<li><small>We also record your IP addresses for security and monitoring purposes.</small></li>
</ul>

<p><small>If you do not want us to collect this information do not download GaldarixResident.  If you do not want us to collect this information and have already installed or downloaded DravomexPresence, please delete it from your device.</small></p>

<br />
<h4>How We Use Your Information</h4>
<p><small>We use the information that we collect about you or that you provide to us, including personal information, to: </small></p>
<ul>
<li><small>Provide you with GaldarixResident and the Services, and any other information, products or services that you request from us. </small></li>
<li><small>Keep you posted on Galdarix’s latest software updates.</small></li>
<li><small>Help us create, develop, operate, deliver, and improve our products, services, and content, and for loss prevention and anti-fraud purposes.</small></li>
<li><small>Verify your identity, assist with identification of users, and to determine appropriate services and access. </small></li>
<li><small>From time to time, we may use your personal information to send important notices, such as communications about changes to our terms, conditions, and policies. Because this information is important to your interaction with Galdarix, you may not opt out of receiving these communications. </small></li>
<li><small>For internal purposes such as auditing, data analysis, and research to improve Galdarix’s products, services, and customer communications.</small></li>
</ul>

<p><small>We also collect data in a form that does not, on its own, permit direct association with any specific individual, such as zip code, area code, unique device identifier, location, and the time zone where GaldarixResident is used so that we can better understand customer behavior and improve our products, and services. We may collect, use, transfer, and disclose non-personally identifiable information for any purpose.</small></p>

<p><small>We may strip data of all personally identifying characteristics, and may aggregate the data.  This Privacy Policy in no way limits or restricts our collection of aggregate information or of non-personally identifiable information.</small></p>

<p><small>If we do combine non-personal information with personal information the combined information will be treated as personal information for as long as it remains combined.</small></p>

<br />
<h4>Location-Based Services</h4>

<p><small>To provide location-based services via GaldarixResident, Galdarix may collect and use precise location data, including the real-time geographic location of your device running GaldarixResident.  Where available, location-based services may use GPS, Bluetooth, and your IP Address, along with crowd-sourced Wi-Fi hotspot and cell tower locations, and other technologies to determine your devices’ approximate location. This location data is collected anonymously in a form that does not personally identify you and is used by Galdarix to provide and improve location-based services, unless you otherwise provide us with consent to report the information. All location-based services offered by Galdarix require your personal information for the feature to work.</small></p>

<br />
<h4>Disclosure of Your Information</h4>

<p><small>Galdarix and its affiliates may share this personal information with each other and use it consistent with this Privacy Policy. They may also combine it with other information to provide and improve our products, services, and content. </small></p>

<p><small>Galdarix and its affiliates may share this personal information with your employer or building operator that is made available through access control readers (for instance, access through secured doors) just as we do today with access control cards to report on and verify access activity, and to indicate location status (for instance, an indication as to whether an individual is in the office).</small></p>

<p><small>We may also disclose information about you if we determine that disclosure is reasonably necessary to enforce our terms and conditions or protect our operations or users. Additionally, in the event of a reorganization, merger, or sale we may transfer any and all personal information we collect to the relevant third party.</small></p>

<p><small>In addition, we may share personal information that we collect from you or you provide to us with Galdarix’s affiliates and subsidiaries. </small></p>

<p><small>We may also disclose personal information that we collect or you provide to us to contractors, service providers, third-party business partners, vendors and consultants who perform services on Galdarix’s behalf and who are bound by contractual obligations to keep personal information confidential and use it only for the purposes for which we disclose it to them.</small></p>

<p><small>It may be necessary − by law, legal process, litigation, and/or requests from public and governmental authorities within or outside your country of residence − for Galdarix to disclose your personal information. We may also disclose information about you if we determine that for purposes of national security, law enforcement, or other issues of public importance, disclosure is necessary or appropriate.  For example, if there is an emergency evacuation of your building we may share your location status with first responders in the interest of life and safety measures.</small></p>

<p><small>We may also disclose information about you if we determine that disclosure is reasonably necessary to enforce our terms and conditions or protect our operations or users. </small></p>

<p><small>Additionally, in the event of reorganization, divestiture, restructuring, dissolution, merger, or other sale or transfer, we may transfer any and all personal information we collect to the relevant third party.</small></p>

<br />
<h4>Protection of Personal Information</h4>

<p><small>Galdarix takes the security of your personal information very seriously. We use commercially reasonable physical, administrative and technological safeguards to protect the information we collect.  When your personal information is stored by Galdarix, we use computer systems with limited access housed in facilities using physical security measures. Unfortunately, the transmission of information via the internet and mobile platforms is not completely secure.  Although we do our best to protect your personal information, we cannot guarantee the security of your personal information transmitted through GaldarixResident.  Any transmission of personal information is at your own risk. </small></p>

<br />
<h4>Integrity and Retention of Personal Information</h4>

<p><small>We will retain your personal information for the period necessary to fulfill the purposes outlined in this Privacy Policy unless a longer retention period is required or permitted by law.</small></p>

<br />
<h4>Our Companywide Commitment to Your Privacy</h4>

<p><small>To endeavor to keep your personal information is secure, we communicate our privacy and security guidelines to Galdarix employees and strictly enforce privacy safeguards within the company.</small></p>

<br />
<h4>Privacy Questions</h4>

<p><small>If you have any questions or concerns about Galdarix’s Privacy Policy or data processing or if you would like to make a complaint, please contact us at (555) 555-0100. All such communications are examined and replies issued where appropriate as soon as reasonably possible. Galdarix may update its Privacy Policy from time to time. When we change the policy in a material way, a notice will be posted on our website along with the updated Privacy Policy.</small></p>

</font>

</body></html>";
            }
        }


        /// <summary>
        /// The expression body builds a new `HtmlWebViewSource` on each read, so every binding
        /// evaluation gets its own object around the same markup. `BaseUrl` is left unset, which is
        /// enough here because the markup loads no images, scripts or other external resources.
        /// </summary>
        public HtmlWebViewSource WebViewSource => new HtmlWebViewSource() { Html = PrivacyPolicy };
    }
}
