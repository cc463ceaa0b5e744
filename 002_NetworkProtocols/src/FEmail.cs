using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Sends mail from the device. This build has no mail composer and no mail service, so a message is
/// written, with copies of its files, to a folder of its own under Outbox in the data folder.
/// </summary>
public static class FEmail
{
	public static string OutboxPath {
		get {
			return FUtil.PersistentDataPath + "/Outbox";
		}
	}

	public static bool CanShowComposer() {
		return false;
	}

	public static void ShowComposerWithImageAndFiles(string to, string bcc, string subject, string body, Texture2D image, float imageQuality, string[] files, Action onSent, Action<string> onFailed, bool attachScreenshot) {
		APISendWithImageAndFiles(to, bcc, subject, body, image, imageQuality, files, onSent, onFailed, attachScreenshot);
	}

	public static void APISendBasic(string fromName, string to, string bcc, string subject, string body, bool sendAsync) {
		APISendWithImageAndFiles(to, bcc, subject, "From: " + fromName + "\n\n" + body, null, 0.0f, null, null, null, false);
	}

	public static void APISendWithImageAndFiles(string to, string bcc, string subject, string body, Texture2D image, float imageQuality, string[] files, Action onSent, Action<string> onFailed, bool attachScreenshot) {
		try {
			string folder = Path.Combine(OutboxPath, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff"));
			Directory.CreateDirectory(folder);

			StringBuilder message = new StringBuilder();
			message.AppendLine("To: " + to);
			message.AppendLine("Bcc: " + bcc);
			message.AppendLine("Subject: " + subject);
			message.AppendLine();
			message.Append(body);
			File.WriteAllText(Path.Combine(folder, "Message.txt"), message.ToString());

			if (files != null) {
				foreach (string file in files) {
					if (File.Exists(file)) {
						File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
					}
				}
			}
		} catch (Exception e) {
			if (onFailed != null) {
				onFailed(e.Message);
			}
			return;
		}
		if (onSent != null) {
			onSent();
		}
	}
}
