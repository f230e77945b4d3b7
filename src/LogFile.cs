using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garmetor.Data;

/// <summary>
/// In-memory log buffer plus the error code table; nothing is written to disk, and the buffer is
/// only read when a mail is built.
/// </summary>
public class LogFile
{
    private static LogFile logFile;

    /// <summary>
    /// 是否自動傳送訊息給開發者
    /// </summary>
    public bool autoSendLog = false;

    /// <summary>
    /// 具有單一實體，屬性為公開、唯讀，確保實例只會被建立一次，且不會被任何外務所更動
    /// </summary>
    public static LogFile Instance
    {
        get
        {
            if (logFile == null)
            {
                // Created on first access, so the constructor's resource parsing runs at that
                // moment rather than at startup.
                logFile = new LogFile();
            }

            return logFile;
        }
        private set
        {
        }
    }

    /// <summary>
    /// 錯誤代碼的對照表
    /// </summary>
    private Dictionary<int, string> errorCodeTable;

    /// <summary>
    /// Log檔案內容
    /// </summary>
    private StringBuilder logText;

    /// <summary>
    /// 建構式，初始化變數
    /// </summary>
    private LogFile()
    {
        logText = new StringBuilder("");
        errorCodeTable = new Dictionary<int, string>();
        // Expects Resources/File/ErrorCode to be JSON with a "list" array of {code, describe}; a
        // missing file or a malformed entry makes the first Instance access throw.
        JObject jsonObject = JObject.Parse(UnityEngine.Resources.Load<UnityEngine.TextAsset>("File/ErrorCode").text);
        JArray elements = (JArray)jsonObject["list"];
        foreach (var element in elements)
        {
            // Dictionary.Add throws on a repeated code, so every code must appear only once in the
            // resource.
            errorCodeTable.Add((int)element["code"], element["describe"].ToString());
        }
    }

    /// <summary>
    /// 讀取檔案內容
    /// </summary>
    public string ReadLogFile()
    {
        return logText.ToString();
    }

    /// <summary>
    /// 寫入Log
    /// </summary>
    /// <param name="content"> Log內容</param>
    public void WriteLog(string content, bool includeTimeStemp = true)
    {
        if (includeTimeStemp)
        {
            // The timestamp uses the current culture's default format, so its layout varies
            // between machines.
            logText.Append(content + " " + DateTime.Now.ToString() + "\n\n");
        }
        else
        {
            // Entries without a timestamp end in one newline; timestamped entries end in a blank
            // line.
            logText.Append(content + "\n");
        }
    }

    /// <summary>
    /// 傳送Email給開發人員
    /// </summary>
    public async void SendEmail(Action onFinish)
    {
        //設定寄件者與收件者
        MailMessage mail = new MailMessage()
        {
            From = new MailAddress("bugtracker@example.com")
        };
        mail.To.Add("bugtracker@example.com");
        //設定SMTP的主機位置及Port
        // Under the one setting, the stand-in server's SMTP receiver: its host, the next port.
        SmtpClient client = new SmtpClient(ValvovexServer.Url == null ? "smtp.gmail.com" : new Uri(ValvovexServer.Url).Host)
        {
            Port = ValvovexServer.Url == null ? 587 : new Uri(ValvovexServer.Url).Port + 1
        };

        //設定標題與內文
        mail.Subject = User.Instance.NAME + " 抓到Bug摟";
        mail.Body = "3.5.4.0 認真點好嗎？";

        //附加檔案
        Attachment attachment = Attachment.CreateAttachmentFromString(Instance.ReadLogFile(), "LogFile" + DateTime.Today.ToString("yyyyMMdd"));
        mail.Attachments.Add(attachment);

        // for gmail only
        client.Credentials = new NetworkCredential("bugtracker@example.com", "YOUR_SMTP_APP_PASSWORD");
        client.EnableSsl = ValvovexServer.Url == null;
        //發送郵件
        // onFinish runs when the send completes, sent or not, so callers such as the loading
        // overlay end then.
        try
        {
            await client.SendMailAsync(mail);
        }
        finally
        {
            onFinish.Invoke();
        }
    }   
    
    /// <summary>
    /// 取出錯誤代碼並轉換為錯誤訊息用的字串
    /// </summary>
    /// <param name="msg"> 解析前的字串</param>
    /// <returns>解析之後的字串</returns>
    public string ErrorCodePharser(string msg)
    {
        // The lazy group takes everything between "Error(" and the first ")", so that text must
        // be a plain integer or int.Parse throws.
        string pattern = @"Error\((.*?)\)";

        Match match = Regex.Match(msg, pattern);

        if (match.Success)
        {
            // A code that is not in errorCodeTable throws KeyNotFoundException instead of
            // returning msg.
            int errorCode = int.Parse(match.Result("$1"));
            string errorCodeStr = @"Error(" + errorCode.ToString() + ")";
            // Example: "Error(404) not found" becomes the table text for 404 followed by " not
            // found".
            return errorCodeTable[errorCode] + msg.Replace(errorCodeStr, "");
        }
        return msg;
    }
}
