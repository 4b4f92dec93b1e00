/*
 * Collects feedback from three input fields and mails it over SMTP with account, device and game
 * details, plus two JSON attachments. Showing the popup writes a game save and the attachment
 * files, and dismissing deletes the attachments. A send first passes the checks in on_send_click,
 * which are skipped in the editor. It then runs send_coroutine, which builds the message, starts
 * an asynchronous send and polls s_is_sending until the completion callback clears it. Static
 * fields carry the failure count, email validity and the clear-fields flag across popup instances,
 * and the failure count also gates IsAvailable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Text;
using System.IO;

public class PopupSendFeedback : PopupBase
{
    /// <summary>
    /// Recipient used in the editor; on_developer_click also puts it in the subject so that
    /// send_coroutine routes mail to it.
    /// </summary>
    private const string EDITOR_EMAIL       = "editor@studio.example";
    /// <summary>
    /// A comma-separated list; MailAddressCollection.Add accepts several addresses in one string.
    /// </summary>
    private const string DEVELOPER_EMAIL    = "editor@studio.example, testers@studio.example";
    /// <summary>
    /// Compared after trimming and lower-casing, so any casing of this placeholder counts as an
    /// empty body.
    /// </summary>
    private const string GENERIC_BODY       = "<empty>";
    /// <summary>
    /// This placeholder address is rejected like an empty field.
    /// </summary>
    private const string GENERIC_EMAIL      = "user@mail.com";
    /// <summary>
    /// Passed to SaveSystem as a save name rather than a path; send_coroutine attaches only the
    /// other two files.
    /// </summary>
    private const string FILE_NAME_GAME_SAVE    = "TacticzShare";
    private const string FILE_NAME_ABV = "TacticzABV.json";
    private const string FILE_NAME_FAILED_CALLS = "TacticzFailedCalls.json";
    private const string SEPARATOR = "\n\n--------------------\n\n";
    /// <summary>
    /// One cached instance is yielded by every send.
    /// </summary>
    private static readonly WaitForSeconds DISMISS_DELAY = new WaitForSeconds(2.0f);

    // Public Methods
    public override void localize_strings()
    {
        base.localize_strings();
        m_input_body.defaultText = Localization.Get("LABEL_FEEDBACK_MESSAGE");
        m_input_body.apply_inactive_color();
        m_input_email.defaultText = Localization.Get("LABEL_FEEDBACK_EMAIL");
        m_input_email.apply_inactive_color();
        m_input_subject.defaultText = Localization.Get("LABEL_FEEDBACK_SUBJECT");
        m_input_subject.apply_inactive_color();
    }

    /// <summary>
    /// Path for the button shown only in debug builds. A missing body or malformed email is
    /// replaced with fixed values, and the subject becomes EDITOR_EMAIL. send_coroutine then uses
    /// that subject as the recipient, because it has no spaces and ends in the domain it checks.
    /// </summary>
    public void on_developer_click()
    {
        m_input_body.value = m_input_body.value.Trim();
        if (string.IsNullOrEmpty(m_input_body.value) || m_input_body.value.ToLower() == GENERIC_BODY)
        {
            m_input_body.value = "Developer Mail";
        }

        m_input_email.value = m_input_email.value.Trim().Replace(" ", string.Empty);
        if (string.IsNullOrEmpty(m_input_email.value)
            || m_input_email.value.ToLower() == GENERIC_EMAIL
            || !m_input_email.value.Contains("@")
            || !m_input_email.value.Contains("."))
        {
            m_input_email.value = "developer@studio.example";
        }

        m_input_subject.value = EDITOR_EMAIL;
        on_send_click();
    }

    /// <summary>
    /// Only emptiness is checked here; the shape checks run on send.
    /// </summary>
    public void on_email_change()
    {
        s_is_email_valid = !string.IsNullOrEmpty(m_input_email.value);
        m_button_send.IsAvailable = s_is_email_valid;
    }

    /// <summary>
    /// Returns from the error view to the form; s_fail_count is left as it is.
    /// </summary>
    public void on_hide_error_click()
    {
        NGUITools.SetActive(m_display_message, true);
        NGUITools.SetActive(m_display_sending, false);
        NGUITools.SetActive(m_button_hide_error, false);
    }

    public void on_send_click()
    {
        // Cleared before every send and set back only by a successful callback, so the fields
        // survive a failed send into the next show.
        s_clear_fields = false;
        // In the editor no checks run and the fields are sent as typed.
        if (Application.isEditor)
        {
            StartCoroutine(send_coroutine());
        }
        else
        {
            m_input_body.value = m_input_body.value.Trim();
            // The trimmed value is written back so the body that is sent matches the one that was
            // checked.
            if (string.IsNullOrEmpty(m_input_body.value) || m_input_body.value.ToLower() == GENERIC_BODY)
            {
                MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_INVALID_FEEDBACK_BODY"));
                return;
            }
            
            m_input_subject.value = m_input_subject.value.Trim();
            if (string.IsNullOrEmpty(m_input_subject.value))
            {
                MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_INVALID_FEEDBACK_SUBJECT"));
                return;
            }

            m_input_email.value = m_input_email.value.Trim().Replace(" ", string.Empty);
            // Same rules as on_developer_click, but a failure here shows an error instead of
            // substituting an address.
            if (string.IsNullOrEmpty(m_input_email.value)
                || m_input_email.value.ToLower() == GENERIC_EMAIL
                || !m_input_email.value.Contains("@")
                || !m_input_email.value.Contains("."))
            {
                MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_INVALID_FEEDBACK_EMAIL"));
                return;
            }

            StartCoroutine(send_coroutine());
        }
    }

    /// <summary>
    /// Handler for the send button while it is unavailable, which happens when the email field is
    /// empty.
    /// </summary>
    public void on_send_unavailable_click()
    {
        show_error_flyoff(Localization.Get("ERROR_INVALID_EMAIL"), null, Vector3.zero);
    }

    // Protected Methods
    protected override void on_show_start()
    {
        base.on_show_start();
        // Both attachment paths are recomputed on each show and placed in the save directory.
        string dir_path = SaveStateExporter.get_save_file_directory();
        m_file_path_abv = dir_path + '/' + FILE_NAME_ABV;
        m_file_path_failed_calls = dir_path + '/' + FILE_NAME_FAILED_CALLS;
        // These files are written before any send so that add_file can find them. Either JSON
        // writer may write nothing, in which case add_file skips that file.
        SaveSystem.save_game_state(FILE_NAME_GAME_SAVE);
        save_ab_variables(m_file_path_abv);
        save_failed_calls(m_file_path_failed_calls);

        NGUITools.SetActive(m_button_developer, Debug.isDebugBuild);
        NGUITools.SetActive(m_display_message, true);
        NGUITools.SetActive(m_display_sending, false);
        NGUITools.SetActive(m_display_spinner, false);
        NGUITools.SetActive(m_button_hide_error, false);

        // True at start-up and after a successful send, so the fields persist after a failure or a
        // plain dismiss.
        if (s_clear_fields)
        {
            m_input_subject.value = string.Empty;
            m_input_email.value = string.Empty;
            m_input_body.value = string.Empty;
        }

        // Send availability follows the email field as it stands after the optional clearing.
        s_is_email_valid = !string.IsNullOrEmpty(m_input_email.value);
        m_button_send.IsAvailable = s_is_email_valid;
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        try
        {
            // Each delete has its own try, so an exception on the first file still lets the second
            // be removed.
            if (File.Exists(m_file_path_abv))
            {
                File.Delete(m_file_path_abv);
            }
        }
        catch (System.Exception e)
        {
        }
        try
        {
            if (File.Exists(m_file_path_failed_calls))
            {
                File.Delete(m_file_path_failed_calls);
            }
        }
        catch (System.Exception e)
        {
        }
    }

    // Additional Methods
    private string fetch_login_info()
    {
        // The capacity is only an initial size; the builder grows past it as needed.
        const int BUFFER_SIZE = 1024;
        StringBuilder builder = new StringBuilder(BUFFER_SIZE);

        // Display Name and Player Tag
        PlayerProfile profile = Main.PlayerProfileManager != null ? Main.PlayerProfileManager.LocalProfile : null;
        if (profile != null)
        {
            builder.AppendLine("Display Name: " + profile.PlayerName);
            builder.AppendLine("Player Tag: " + profile.Tag);
            if (profile.ClanInfo != null)
            {
                builder.AppendLine("Clan Name: " + profile.ClanInfo.Name);
                builder.AppendLine("Clan Tag: " + profile.ClanInfo.Tag);
            }
        }

        // GC ID, GUID, and Login Status
        builder.AppendLine("GC ID: " + Singleton<AccountsManager>.Instance.GCID);
        builder.AppendLine("User GUID: " + UserIDs.get_user_id(UserIDType.GCBILLING));
        builder.AppendLine("User Battle ID: " + Main.MetaGamePlayer.BattleID);
        // The login status value indexes a cached table of names.
        builder.AppendLine("Login Status: " + EnumCache.LOGIN_STATUS[Main.MetaGamePlayer.LoginStatus]);

        // Server Data Managers
        IServerDataManager[] managers = Main.ServerDataManagers;
        if (managers != null)
        {
            for (int i = 0; i < managers.Length; i++)
            {
                IServerDataManager mgr = managers[i];
                string status_str = null;
                // Precedence: not ready to load gives Waiting, otherwise set up gives Loaded,
                // otherwise Loading. For example, ready but not set up yields "Loading".
                if (!mgr.IsReadyToLoad)
                {
                    status_str = "Waiting";
                }
                else if (mgr.IsSetup)
                {
                    status_str = "Loaded";
                }
                else
                {
                    status_str = "Loading";
                }
                // One line per manager, labelled with its runtime type name.
                builder.Append(string.Format("{0} : {1}\n", mgr.GetType().Name, status_str));
            }
        }

        // Trim drops the trailing newline left by the last append.
        return (builder.ToString().Trim());
    }

    private string fetch_system_info()
    {
        const int BUFFER_SIZE = 1024;
        StringBuilder builder = new StringBuilder(BUFFER_SIZE);
        builder.AppendLine("Version: " + StringDefinitions.build_version_number());
        builder.AppendLine("Advertiser ID: " + Main.AdvertiserID);
        builder.AppendLine("Vendor ID: " + DeviceUtilities.vendor_id);
        builder.AppendLine("Device Model: " + SystemInfo.deviceModel);
        builder.AppendLine("Device Name: " + SystemInfo.deviceName);
        builder.AppendLine("Device Type: " + SystemInfo.deviceType);
        builder.AppendLine("Device Unique Identifier: " + DeviceUtilities.system_info_device_unique_identifier);
        builder.AppendLine("Graphics Device ID: " + SystemInfo.graphicsDeviceID);
        builder.AppendLine("Graphics Device Name: " + SystemInfo.graphicsDeviceName);
        builder.AppendLine("Graphics Device Type: " + SystemInfo.graphicsDeviceType);
        builder.AppendLine("Graphics Device Vendor: " + SystemInfo.graphicsDeviceVendor);
        builder.AppendLine("Graphics Memory Size: " + SystemInfo.graphicsMemorySize);
        builder.AppendLine("Graphics Multi Threaded: " + SystemInfo.graphicsMultiThreaded);
        builder.AppendLine("Graphics Shader Level: " + SystemInfo.graphicsShaderLevel);
        builder.AppendLine("Max Texture Size: " + SystemInfo.maxTextureSize);
        builder.AppendLine("Network Type: " + NetworkStateManager.NetworkType);
        builder.AppendLine("Operating System: " + SystemInfo.operatingSystem);
        builder.AppendLine("Processor Count: " + SystemInfo.processorCount);
        builder.AppendLine("Processor Frequency: " + SystemInfo.processorFrequency);
        builder.AppendLine("Processor Type: " + SystemInfo.processorType);
        builder.AppendLine("Supports Accelerometer: " + SystemInfo.supportsAccelerometer);
        builder.AppendLine("System Memory Size: " + SystemInfo.systemMemorySize);
        builder.AppendLine("Data Path: " + Application.dataPath);
        return (builder.ToString().Trim());
    }

    /// <summary>
    /// The body is ordered as message, email, login info, system info and game info, separated by
    /// SEPARATOR. Debug builds add the viewed errors at the end. It starts with an 8 KB capacity.
    /// </summary>
    private string fetch_body_text()
    {
        const int BUFFER_SIZE = 1024 * 8;
        StringBuilder builder = new StringBuilder(BUFFER_SIZE);
        builder.Append(m_input_body.value.Trim());
        builder.Append(SEPARATOR);

        builder.Append("Email: " + m_input_email.value.Trim());
        builder.Append(SEPARATOR);
        builder.Append(fetch_login_info());
        builder.Append(SEPARATOR);
        builder.Append(fetch_system_info());
        builder.Append(SEPARATOR);

        builder.Append(MonoBehaviourSingleton<GameMetrics>.Instance.fetch_game_info());

        // Only debug builds include viewed errors, one "LogType: Message" line each.
        if (Debug.isDebugBuild)
        {
            builder.Append(SEPARATOR);
            for (int i = 0, count = ErrorManager.ErrorsViewed.Count; i < count; i++)
            {
                ErrorManager.Error error = ErrorManager.ErrorsViewed[i];
                builder.Append(string.Format("{0}: {1}\n", error.LogType, error.Message));
            }
        }

        return (builder.ToString().Trim());
    }

    /// <summary>
    /// Writes only the first JSON string returned. No file is written when the list is empty or the
    /// formatted text is empty.
    /// </summary>
    private void save_ab_variables(
        string file_path,
        ABTestManager.VariableValueType value_type = ABTestManager.VariableValueType.ALL_WITH_RULES)
    {
        List<string> values = ABTestManager.get_all_variables_as_json(int.MaxValue, value_type);
        if (values.Count == 0)
        {
            return;
        }

        string json_str = JSONFormatter.format(values[0]);
        if (string.IsNullOrEmpty(json_str))
        {
            return;
        }

        // A write exception is caught and ignored; add_file then attaches whatever file exists at
        // the path.
        try
        {
            File.WriteAllText(file_path, json_str);
        }
        catch (System.Exception e)
        {
            
        }
    }

    /// <summary>
    /// Writes the failed server calls by hand as a JSON array. Each call becomes one object with
    /// its request, reply, error code and error message, plus server time when present. Nothing is
    /// written for a null or empty list.
    /// </summary>
    private void save_failed_calls(string file_path)
    {
        if (RESTfulServerCallManager.FailedCallList == null)
        {
            return;
        }

        // Count is read once, so the loop relies on the list not shrinking while it writes.
        int count = RESTfulServerCallManager.FailedCallList.Count; 
        if (count == 0)
        {
            return;
        }

        try
        {
            using (StreamWriter writer = new StreamWriter(file_path))
            {
                writer.Write('[');
                for (int i = 0; i < count; i++)
                {
                    RESTfulServerCallBase failed_call = RESTfulServerCallManager.FailedCallList[i];
                    writer.Write("{\"request\":");
                    writer.Write((failed_call.Data as IDictionary).to_json());
                    writer.Write(",\"reply\":");
                    writer.Write((failed_call.ResponseData as IDictionary).to_json());
                    writer.Write(string.Format(",\"error_code\":\"{0}\"", failed_call.ResponseErrorCode));
                    // This TextWriter.Write(string, object) overload formats like string.Format,
                    // filling {0} with the message.
                    writer.Write(",\"error_message\":\"{0}\"", failed_call.ResponseErrorMessage);
                    if (failed_call.ServerTime != null)
                    {
                        writer.Write(string.Format(",\"server_time\":\"{0}\"", failed_call.ServerTime));
                    }

                    writer.Write("}");
                    // Commas go only between objects, so two calls give [{...},{...}].
                    if (i < (count - 1))
                    {
                        writer.Write(",");
                    }
                }

                writer.Write(']');
            }
        }
        catch (System.Exception e)
        {
            
        }
    }

    /// <summary>
    /// Missing files are skipped. Existing ones are attached as octet-stream, with the file's
    /// creation, write and access times copied into the content disposition.
    /// </summary>
    private void add_file(string file_name, MailMessage mail)
    {
        if (!File.Exists(file_name))
        {
            return;
        }

        Attachment attachment = new Attachment(file_name, System.Net.Mime.MediaTypeNames.Application.Octet);
        System.Net.Mime.ContentDisposition disposition = attachment.ContentDisposition;
        disposition.CreationDate = File.GetCreationTime(file_name);
        disposition.ModificationDate = File.GetLastWriteTime(file_name);
        disposition.ReadDate = File.GetLastAccessTime(file_name);
        mail.Attachments.Add(attachment);
    }

    private IEnumerator send_coroutine()
    {
        // Input stays disabled until the send resolves; it is re-enabled only on failure, since
        // success dismisses the popup.
        disable_input(this);
        NGUITools.SetActive(m_display_message, false);
        NGUITools.SetActive(m_display_sending, true);
        NGUITools.SetActive(m_display_spinner, true);
        NGUITools.SetActive(m_button_hide_error, false);
        m_label_sending.text = Localization.Get("DESCRIPTION_SEND_FEEDBACK_INFO");
        // Waits one frame so the sending view is drawn before the message is built.
        yield return null;

        MailMessage mail = new MailMessage();
        s_is_sending = true;
        // The subject tag is the part of the reply address before '@', upper-cased; "abc@def"
        // becomes "ABC". When '@' is absent or first, the whole trimmed text is kept.
        string id = m_input_email.value.Trim();
        int index_of_amp = id.IndexOf('@');
        if (index_of_amp > 0)
        {
            id = id.Substring(0, index_of_amp);
        }
        id = id.ToUpper();
        string subject = m_input_subject.value.Trim();
        // Recipient precedence: first a single-word subject ending in the checked domain, then the
        // editor address, then the developer list in debug builds, and otherwise the configured
        // recipient.
        string email = ABVariables.FEEDBACK_RECIPIENT_EMAIL.Value;

        if (!subject.Contains(" ") && subject.ToLower().EndsWith("@studio.example"))
        {
            email = subject;
        }
        else if (Application.isEditor)
        {
            email = EDITOR_EMAIL;
        }
        else if (Debug.isDebugBuild)
        {
            email = DEVELOPER_EMAIL;
        }
        // If building the message fails, a failure is counted but the send is still attempted with
        // whatever fields were set.
        try
        {
            // MailAddress throws on a malformed address, which lands in the catch below.
            mail.ReplyTo = new MailAddress(m_input_email.value.Trim());
            mail.From = new MailAddress(ABVariables.FEEDBACK_SENDER_EMAIL.Value);
            mail.To.Add(email);
            // note @ : has a special meaning when sent in the subject line, be sure to remove any '@'s from the user
            //          prefix of the address
            mail.Subject = string.Format("[{0}::{1}]  {2}",
                                         "Clash Tactics",
                                         id,
                                         m_input_subject.value.Trim());

            string file_text = fetch_body_text();

            mail.Body = file_text;

            add_file(m_file_path_abv, mail);
            add_file(m_file_path_failed_calls, mail);
        }
        catch (System.Exception e)
        {
            ++s_fail_count;
        }
        // Yields a frame between building the message and sending it.
        yield return null;

        try
        {
            // Host, port and credentials come from ABVariables. IsAvailable checks that they are
            // set, but this coroutine does not check them again.
            SmtpClient client = new SmtpClient();
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.Host = ABVariables.FEEDBACK_SENDER_HOST.Value;
            client.Port = ABVariables.FEEDBACK_SENDER_PORT.Value;
            client.Credentials = new NetworkCredential(ABVariables.FEEDBACK_SENDER_USER_NAME.Value,
                                                       ABVariables.FEEDBACK_SENDER_PASSWORD.Value);
            client.EnableSsl = true;
            client.SendCompleted += new SendCompletedEventHandler(callback);
            // ServicePointManager is static, so this callback applies process-wide and stays set
            // after this send. It accepts a certificate only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = delegate (object s,
                                                                                 X509Certificate certificate,
                                                                                 X509Chain chain,
                                                                                 SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            object userState = "send_message";
            // SendAsync returns at once; the result arrives in callback, which clears
            // s_is_sending.
            client.SendAsync(mail, userState);
        }
        catch (System.Exception e)
        {
            // If starting the send throws, callback never runs, so the flag is cleared here to end
            // the poll loop.
            ++s_fail_count;
            s_is_sending = false;
        }

        // Polls once per frame and ends only when callback or the catch above clears the flag.
        while (s_is_sending)
        {
            yield return null;
        }

        // Disposing the attachments releases their streams on the two files before
        // on_dismiss_start deletes them.
        mail.Attachments.Dispose();
        mail.Dispose();
        mail = null;

        NGUITools.SetActive(m_display_spinner, false);

        // A successful callback resets the static count. If building fails (count 1) but the send
        // then succeeds, the count drops to 0 and the success text is shown.
        if (s_fail_count == 0)
        {
            // Failed calls are flushed only after a confirmed send, because the list was written
            // into the attachment.
            RESTfulServerCallManager.flush_failed_calls();
            m_label_sending.text = Localization.Get("DESCRIPTION_SEND_FEEDBACK_SUCCESS");
        }
        else
        {
            // After a 501 or 554 rejection s_is_email_valid is false, which selects the
            // email-specific message.
            if (s_is_email_valid)
            {
                m_label_sending.text = Localization.Get("DESCRIPTION_SEND_FEEDBACK_ERROR");
            }
            else
            {
                m_label_sending.text = Localization.Get("DESCRIPTION_SEND_FEEDBACK_EMAIL_ERROR");
            }
        }

        // On failure the hide-error button appears and input returns, leaving the popup open; on
        // success it waits DISMISS_DELAY and then dismisses.
        if (s_fail_count > 0)
        {
            NGUITools.SetActive(m_button_hide_error, true);
            enable_input(this);
        }
        else
        {
            yield return DISMISS_DELAY;
            dismiss();
        }
    }

    private void callback(object sender, AsyncCompletedEventArgs e)
    {
        // Get the unique identifier for this asynchronous operation.
        string userState = (string)e.UserState;

        if (e.Error != null)
        {
            s_error_string = string.Format("PopupSendFeedback: [{0}] {1}", userState, e.Error.ToString());
            ++s_fail_count;
            SmtpException ex = e.Error as SmtpException;
            if (ex != null)
            {
                // Both the status code and the numeric text in the message must match; a
                // SyntaxError whose message lacks "501" leaves validity unchanged.
                if (ex.StatusCode == SmtpStatusCode.SyntaxError
                    && ex.Message.Contains("501"))
                {
                    s_is_email_valid = false;
                }
                else if (ex.StatusCode == SmtpStatusCode.TransactionFailed
                    && ex.Message.Contains("554"))
                {
                    s_is_email_valid = false;
                }
            }
        }
        else if (e.Cancelled)
        {
            s_error_string = string.Format("PopupSendFeedback: [{0}] Send canceled", userState);
            ++s_fail_count;
        }
        else
        {
            // Success resets the static failure count, which also reopens IsAvailable if the count
            // had reached the limit.
            s_error_string = null;
            s_fail_count = 0;
            s_clear_fields = true;
        }

        // Cleared last in every branch so that send_coroutine's poll loop can move on.
        s_is_sending = false;
    }

    // Public Properties
    public static bool IsAvailable
    {
        // True only when every sender setting is non-empty, the port is positive, and fewer
        // failures than FEEDBACK_FAIL_LIMIT have built up since the last success. With a limit of
        // 3 and two failures, sending is still allowed.
        get
        {
            return (string.IsNullOrEmpty(ABVariables.FEEDBACK_RECIPIENT_EMAIL.Value) == false
                    && string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_EMAIL.Value) == false
                    && string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_HOST.Value) == false
                    && string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_PASSWORD.Value) == false
                    && string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_USER_NAME.Value) == false
                    && ABVariables.FEEDBACK_SENDER_PORT.Value > 0
                    && s_fail_count < ABVariables.FEEDBACK_FAIL_LIMIT.Value);
        }
    }

    // Static Variables
    private static bool s_clear_fields = true;
    private static string s_error_string = null;
    /// <summary>
    /// Counts failures across sends and popup instances until a successful callback resets it.
    /// </summary>
    private static int s_fail_count = 0;
    /// <summary>
    /// Set by send_coroutine, cleared by callback or by a failed start, and polled each frame.
    /// </summary>
    private static bool s_is_sending = false;
    /// <summary>
    /// Also drives m_button_send.IsAvailable; callback clears it on certain SMTP rejections.
    /// </summary>
    private static bool s_is_email_valid = false;

    // Cached References
    [SerializeField] private GameObject m_display_message = null;
    [SerializeField] private GameObject m_display_sending = null;
    [SerializeField] private GameObject m_display_spinner = null;
    [SerializeField] private UIButton m_button_developer = null;
    [SerializeField] private UIButton m_button_hide_error = null;
    [SerializeField] private UIButton m_button_send = null;
    [SerializeField] private UIInput m_input_body = null;
    [SerializeField] private UIInput m_input_email = null;
    [SerializeField] private UIInput m_input_subject = null;
    [SerializeField] private UILabel m_label_sending = null;

    /// <summary>
    /// Set in on_show_start, attached by send_coroutine and deleted in on_dismiss_start.
    /// </summary>
    private string m_file_path_abv = null;
    private string m_file_path_failed_calls = null;
}
