/*
 * Sends one HTML mail per call over SMTP, using the host and credentials given at construction
 * plus the port, SSL and sender properties. A failure returns false with a message instead of
 * throwing.
 */
namespace ZenleVo {
  using System;
  using System.Net;
  using System.Net.Mail;

  public class cSimpleSendEmail {
    private string mHost;
    private bool mUseAuthentication;
    private string mUserName;
    private string mPassword;

    public bool SmtpUseSSL { get; set; }
    public int SmtpPort { get; set; } = 25;
    public string SenderAddress { get; set; }
    public string SenderName { get; set; }
    public string ShortError { get; private set; } = "";

    public cSimpleSendEmail(string pHost, bool pUseAuthentication, string pUserName, string pPassword) {
      mHost = pHost;
      mUseAuthentication = pUseAuthentication;
      mUserName = pUserName;
      mPassword = pPassword;
    }

    // True when the mail was sent; otherwise false and the reason in ShortError.
    public bool SendHTMLEmail(string pTo, string pSubject, string pHtmlBody) {
      // Cleared first so that a message from an earlier failure is not read after a later success.
      ShortError = "";
      try {
        using ( MailMessage xMessage = new MailMessage(new MailAddress(SenderAddress, SenderName), new MailAddress(pTo)) )
        using ( SmtpClient xClient = new SmtpClient(mHost, SmtpPort) ) {
          xMessage.Subject = pSubject;
          xMessage.Body = pHtmlBody;
          xMessage.IsBodyHtml = true;
          xClient.EnableSsl = SmtpUseSSL;
          if ( mUseAuthentication ) {
            xClient.Credentials = new NetworkCredential(mUserName, mPassword);
          }
          xClient.Send(xMessage);
        }
        return true;
      } catch ( Exception ex ) {
        // The innermost exception's message; errors from invalid sender or recipient addresses
        // also end up here.
        ShortError = ex.GetBaseException().Message;
        return false;
      }
    }
  }
}
