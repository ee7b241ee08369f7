/*
 * Sends one HTML email from one address to another through the named SMTP server, logging in with
 * the given user and password and encoding both subject and body as GB2312.
 */
using System.Web;
using System.Web.Mail;
namespace Tallelor.Common {
	/// <summary>
	///MailClass 使用System.Net.Mail方式来发送邮件
	/// </summary>
	public class NetMail {
		public NetMail() { }
		// mailFrom：发送源邮件地址
		// mailTo：目的地邮件地址
		// mailSubject：邮件标题
		// mailbody：邮件内容
		public static bool sendMail(
			string mailFrom, 
			string mailTo, 
			string mailSubject, 
			string mailBody, 
			string smtpServer, 
			string smtpUser, 
			string smtpPwd) {
			System.Net.Mail.MailMessage mailMsg = new System.Net.Mail.MailMessage( mailFrom, mailTo );
			mailMsg.Subject = mailSubject;
			mailMsg.Body = mailBody;
			mailMsg.SubjectEncoding = System.Text.Encoding.GetEncoding( "gb2312" );
			mailMsg.BodyEncoding = System.Text.Encoding.GetEncoding( "gb2312" );
			mailMsg.IsBodyHtml = true;
			mailMsg.Priority = System.Net.Mail.MailPriority.Normal;
			System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient( smtpServer );
			client.UseDefaultCredentials = false;
			client.Credentials = new System.Net.NetworkCredential( smtpUser, smtpPwd );
			client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
			try {
				client.Send( mailMsg );
				return true;
			} catch {
				// Any exception from the send, such as a refused login or an unreachable server,
				// is caught and reported only as false; the message is disposed either way.
				return false;
			} finally {
				mailMsg.Dispose();
			}
		}
	}
}
