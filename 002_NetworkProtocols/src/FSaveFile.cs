using System;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// One save file. A relative name lives in the data folder; with keepBackup the previous contents
/// are kept as name.bak and read back when the file itself is missing. Saves are written whole to
/// a temporary file first, so a file is never left half written.
/// </summary>
public class FSaveFile
{
	protected string mPath;
	protected bool mKeepBackup;
	protected byte[] mData;

	public FSaveFile(string filename, bool inDataFolder, bool keepBackup, bool isDefaultProfile, bool checkData, bool saveAsync, string key = null, string iv = null) {
		mPath = inDataFolder ? Path.Combine(FUtil.PersistentDataPath, filename) : filename;
		mKeepBackup = keepBackup;
	}

	public bool SaveInProgess { get; protected set; }

	/// <summary>
	/// The data read by the last Load, or null when there was no file.
	/// </summary>
	public string DataAsUTF8String {
		get {
			return mData != null ? Encoding.UTF8.GetString(mData) : null;
		}
	}

	public void Load() {
		mData = null;
		if (File.Exists(mPath)) {
			mData = File.ReadAllBytes(mPath);
		} else if (mKeepBackup && File.Exists(BackupPath)) {
			mData = File.ReadAllBytes(BackupPath);
		}
	}

	public void Save(XmlElement root) {
		Save(FXmlElementExtensions.ConvertDocToString(root, true));
	}

	public void Save(string text) {
		SaveInProgess = true;
		try {
			string folder = Path.GetDirectoryName(mPath);
			if (!string.IsNullOrEmpty(folder)) {
				Directory.CreateDirectory(folder);
			}
			string tempPath = mPath + ".tmp";
			File.WriteAllText(tempPath, text, new UTF8Encoding(false));
			if (mKeepBackup && File.Exists(mPath)) {
				File.Copy(mPath, BackupPath, true);
			}
			File.Move(tempPath, mPath, true);
			mData = Encoding.UTF8.GetBytes(text);
		} finally {
			SaveInProgess = false;
		}
	}

	public void Delete() {
		if (File.Exists(mPath)) {
			File.Delete(mPath);
		}
		if (File.Exists(BackupPath)) {
			File.Delete(BackupPath);
		}
		mData = null;
	}

	protected string BackupPath {
		get { return mPath + ".bak"; }
	}
}
