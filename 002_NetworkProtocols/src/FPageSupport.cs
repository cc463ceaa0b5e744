using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Text;
using System.IO;

public class FPageSupport : FUIPage
{
	public static readonly float cMargin = 24;
	public static readonly float cNameNodeHeight = 96;
	public static readonly float cSubmitButtonHeight = 96;

	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;

	protected FNode mNameNode;
	protected FLabel mNameLabel;
	protected FSlicedSprite mNameTextBackground;
	protected FTextEntry mNameTextEntry;

	protected FNode mEmailNode;
	protected FLabel mEmailLabel;
	protected FSlicedSprite mEmailTextBackground;
	protected FTextEntry mEmailTextEntry;

	protected FNode mSubjectNode;
	protected FLabel mSubjectLabel;
	protected FSlicedSprite mSubjectTextBackground;
	protected FTextEntry mSubjectTextEntry;

	protected FNode mDetailsNode;
	protected FLabel mDetailsLabel;
	protected FSlicedSprite mDetailsTextBackground;
	protected FTextEntry mDetailsTextEntry;
	protected FUIButton mSubmitButton;

	protected FNode mFocusNode;
	protected List<FNode> mTabNodes = new List<FNode>();

	public FPageSupport(string name) : base(name)
	{
		Modal = true;
		SepiaUnder = true;
		TransitionStyle = TransitionStyles.Scale;

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png", -1f);
		mBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("PageSupport.TitleLabel"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		mNameNode = new FNode(Name + ".NameNode");
		mNameNode.SetParent(mDialog);

		mNameLabel = new FLabel(Name + ".NameNode.NameLabel", "DefaultStyleLight", string.Empty, 36, true);
		mNameLabel.SetParent(mNameNode);
		mNameLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mNameLabel.Text = FLoc.GetString("PageSupport.NameLabel");
		mNameLabel.Color = FUI.Colors.UITitle;

		mNameTextBackground = new FSlicedSprite(Name + ".NameNode.NameTextBackground", "BlackSquare.png", -1f);
		mNameTextBackground.SetParent(mNameNode);

		mNameTextEntry = new FTextEntry(Name + ".NameNode.TextEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.Bottom, FPlayerData.cBugReportNameMaxLength, false, true);
		mNameTextEntry.SetParent(mNameNode);
		mNameTextEntry.AddHandleWantFocus(HandleChildWantFocus);
		mNameTextEntry.SetKeyboardAutocorrect(false);

		mEmailNode = new FNode(Name + ".EmailNode");
		mEmailNode.SetParent(mDialog);

		mEmailLabel = new FLabel(Name + ".EmailNode.EmailLabel", "DefaultStyleLight", string.Empty, 36, true);
		mEmailLabel.SetParent(mEmailNode);
		mEmailLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mEmailLabel.Text = FLoc.GetString("PageSupport.EmailLabel");
		mEmailLabel.Color = FUI.Colors.UITitle;

		mEmailTextBackground = new FSlicedSprite(Name + ".EmailNode.EmailTextBackground", "BlackSquare.png", -1f);
		mEmailTextBackground.SetParent(mEmailNode);

		mEmailTextEntry = new FTextEntry(Name + ".EmailNode.TextEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.Bottom, FPlayerData.cBugReportNameMaxLength, false, true);
		mEmailTextEntry.SetParent(mEmailNode);
		mEmailTextEntry.AddHandleWantFocus(HandleChildWantFocus);
		mEmailTextEntry.SetKeyboardType(TouchScreenKeyboardType.EmailAddress);
		mEmailTextEntry.SetKeyboardAutocorrect(false);

		mSubjectNode = new FNode(Name + ".SubjectNode");
		mSubjectNode.SetParent(mDialog);

		mSubjectLabel = new FLabel(Name + ".SubjectNode.EmailLabel", "DefaultStyleLight", string.Empty, 36, true);
		mSubjectLabel.SetParent(mSubjectNode);
		mSubjectLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mSubjectLabel.Text = FLoc.GetString("PageSupport.SubjectLabel");
		mSubjectLabel.Color = FUI.Colors.UITitle;

		mSubjectTextBackground = new FSlicedSprite(Name + ".SubjectNode.SubjectTextBackground", "BlackSquare.png", -1f);
		mSubjectTextBackground.SetParent(mSubjectNode);

		mSubjectTextEntry = new FTextEntry(Name + ".SubjectNode.TextEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.Bottom, FPlayerData.cBugReportNameMaxLength, false, true);
		mSubjectTextEntry.SetParent(mSubjectNode);
		mSubjectTextEntry.AddHandleWantFocus(HandleChildWantFocus);

		mDetailsNode = new FNode(Name + ".DetailsNode");
		mDetailsNode.SetParent(mDialog);

		mDetailsLabel = new FLabel(Name + ".DetailsNode.DetailsLabel", "DefaultStyleLight", string.Empty, 36, true);
		mDetailsLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mDetailsLabel.SetParent(mDialog);
		mDetailsLabel.Text = FLoc.GetString("PageSupport.DetailsLabel");
		mDetailsLabel.Color = FUI.Colors.UITitle;

		mDetailsTextBackground = new FSlicedSprite(Name + ".DetailsNode.DetailsTextBackground", "BlackSquare.png", -1f);
		mDetailsTextBackground.SetParent(mDetailsNode);

		mDetailsTextEntry = new FTextEntry(Name + ".DetailsNode.TextEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.Top, 512, true, true);
		mDetailsTextEntry.SetParent(mDetailsNode);
		mDetailsTextEntry.AddHandleWantFocus(HandleChildWantFocus);

		mSubmitButton = FUI.Buttons.AllocateStandardButton("PageSupport.SubmitButton", HandleSubmitButton, true, FUI.Buttons.StandardButtonBackgroundColor.cBlue);
		mSubmitButton.SetParent(mDialog);

		mTabNodes.Add(mNameTextEntry);
		mTabNodes.Add(mEmailTextEntry);
		mTabNodes.Add(mSubjectTextEntry);
		mTabNodes.Add(mDetailsTextEntry);
		mTabNodes.Add(mSubmitButton);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		Vector2 dialogSize = new Vector2(Futile.Screen.Width * 0.8f, Futile.Screen.Height * 0.8f);

		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, dialogSize);
		mBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

		Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		Vector2 nameSize = new Vector2 ( dialogSize.x - (cMargin * 2), cNameNodeHeight );
		Vector2 emailSize = new Vector2 ( dialogSize.x - (cMargin * 2), cNameNodeHeight );
		Vector2 subjectSize = new Vector2 ( dialogSize.x - (cMargin * 2), cNameNodeHeight );
		Vector2 detailLayoutSize = new Vector2 ( dialogSize.x - (cMargin * 2), dialogSize.y - cMargin - titleSize.y - cMargin - cMargin );
		Vector2 detailsTextSize = new Vector2 ( detailLayoutSize.x, detailLayoutSize.y - nameSize.y - cMargin - emailSize.y - cMargin - subjectSize.y - cMargin - cSubmitButtonHeight - cMargin );
		Vector2 underlineSize = new Vector2 ( detailsTextSize.x, cNameNodeHeight );

		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, new Vector2(0, -mTitleBar.ExteriorMargin));

		Vector2 buttonSize = new Vector2(cSubmitButtonHeight * 3, cSubmitButtonHeight);
		mSubmitButton.DockInside(mDialog, InnerDock.Bottom, buttonSize, new Vector2(0, cMargin));

		mNameNode.DockOutside(mTitleBar, OuterDock.Bottom, nameSize, new Vector2(0, -cMargin));

		Vector2 nameLabelSize = new Vector2 ( nameSize.x * 0.2f, nameSize.y );
		mNameLabel.DockInside(mNameNode, InnerDock.Left, nameLabelSize, Vector2.zero);

		Vector2 nameTextEntrySize = new Vector2 ( nameSize.x - nameLabelSize.x, nameSize.y);
		mNameTextBackground.DockInside(mNameNode, InnerDock.Right, nameTextEntrySize, Vector2.zero);
		mNameTextEntry.DockInside(mNameNode, InnerDock.Right, nameTextEntrySize, Vector2.zero);

		mEmailNode.DockOutside(mNameNode, OuterDock.Bottom, emailSize, new Vector2(0, -cMargin));

		Vector2 emailLabelSize = new Vector2 ( emailSize.x * 0.2f, emailSize.y );
		mEmailLabel.DockInside(mEmailNode, InnerDock.Left, emailLabelSize, Vector2.zero);

		Vector2 emailTextEntrySize = new Vector2 ( emailSize.x - emailLabelSize.x, emailSize.y);
		mEmailTextBackground.DockInside(mEmailNode, InnerDock.Right, emailTextEntrySize, Vector2.zero);
		mEmailTextEntry.DockInside(mEmailNode, InnerDock.Right, emailTextEntrySize, Vector2.zero);

		mSubjectNode.DockOutside(mEmailNode, OuterDock.Bottom, subjectSize, new Vector2(0, -cMargin));

		Vector2 subjectLabelSize = new Vector2 ( subjectSize.x * 0.2f, subjectSize.y );
		mSubjectLabel.DockInside(mSubjectNode, InnerDock.Left, subjectLabelSize, Vector2.zero);

		Vector2 subjectTextEntrySize = new Vector2 ( subjectSize.x - subjectLabelSize.x, subjectSize.y);
		mSubjectTextBackground.DockInside(mSubjectNode, InnerDock.Right, subjectTextEntrySize, Vector2.zero);
		mSubjectTextEntry.DockInside(mSubjectNode, InnerDock.Right, subjectTextEntrySize, Vector2.zero);

		mDetailsLabel.DockOutside(mSubjectNode, OuterDock.Bottom, underlineSize, new Vector2(0, -8));
		mDetailsNode.DockCustom(mDialog, HorizSide.Left, cMargin, mDialog, HorizSide.Right, -cMargin, mDetailsLabel, VertSide.Bottom, 24, mSubmitButton, VertSide.Top, cMargin);
		mDetailsTextBackground.ExpandToFill(mDetailsNode, 0, 0);
		mDetailsTextEntry.ExpandToFill(mDetailsNode, 0, 0);

		MarkDirtyRecursive();
	}

	public bool IsTextEntryOn()
	{
		return OnStage;
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();

		TransitionIn(mDialog);

		mFocusNode = null;

		if ((mNameTextEntry != null) && (mDetailsTextEntry != null))
		{
			mNameTextEntry.SetText(FApp.PlayerData.BugReportName);
			mDetailsTextEntry.SetText(string.Empty);
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		SetFocus(null);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if ((mFocusNode == null) && !IsTransitioning)
		{
			SetInitialFocus();
		}

		bool nameGood = false;
		if ((mNameTextEntry != null) && !string.IsNullOrEmpty(mNameTextEntry.EscapedText))
		{
			nameGood = true;
		}

		bool bodyGood = false;
		if ((mDetailsTextEntry != null) && !string.IsNullOrEmpty(mDetailsTextEntry.EscapedText))
		{
			bodyGood = true;
		}

		bool subjectGood = false;
		if ((mSubjectTextEntry != null) && !string.IsNullOrEmpty(mSubjectTextEntry.EscapedText))
		{
			subjectGood = true;
		}

		bool emailGood = false;
		if ((mEmailTextEntry != null) && !string.IsNullOrEmpty(mEmailTextEntry.EscapedText))
		{
			string pattern = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
			if (System.Text.RegularExpressions.Regex.Match(mEmailTextEntry.EscapedText, pattern).Success)
			{
				emailGood = true;
			}
		}

		if (mSubmitButton != null)
		{
			if (nameGood && bodyGood && subjectGood && emailGood)
			{
				mSubmitButton.Enable(true, false);
			}
			else
			{
				mSubmitButton.Disable(true, false);
			}
		}
	}

	protected void HandleSubmitButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SubmitSupportTicket();

		CloseDialog();
	}

	protected void SetInitialFocus()
	{
		if ((mNameTextEntry != null) && (mEmailTextEntry != null))
		{
			if (string.IsNullOrEmpty(FApp.PlayerData.BugReportName))
			{
				SetFocus(mNameTextEntry);
			}
			else
			{
				SetFocus(mEmailTextEntry);
			}
		}
	}

	protected void SetFocus(FNode node)
	{
		if (mFocusNode != null)
		{
			Futile.Instance.RemoveFocusNode(mFocusNode);
		}

		mFocusNode = node;

		if (mFocusNode != null)
		{
			Futile.Instance.AddFocusNode(mFocusNode);
		}
	}

	protected int GetTabIndex(FNode node)
	{
		for (int i = 0; i < mTabNodes.Count; i++)
		{
			if (mTabNodes[i] == node)
			{
				return i;
			}
		}

		return -1;
	}

	public void HandleChildWantFocus(FNode childNode)
	{
		if (childNode == null)
		{
			return;
		}

		if (!mTabNodes.Contains(childNode))
		{
			return;
		}

		SetFocus(childNode);
	}

	public override bool HandleInput()
	{
		// Tab key.
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			int index = GetTabIndex(mFocusNode);
			if (index < 0)
			{
				SetInitialFocus();
				return true;
			}

			int direction = 1;

			int nextTabIndex = index + direction;

			for (; nextTabIndex != index; nextTabIndex = (nextTabIndex + direction + mTabNodes.Count) % mTabNodes.Count)
			{
				if (nextTabIndex >= mTabNodes.Count)
				{
					nextTabIndex = 0;
				}
				else if (nextTabIndex < 0)
				{
					nextTabIndex = mTabNodes.Count - 1;
				}

				FNode node = mTabNodes[nextTabIndex];
				if (node.CanGainFocus())
				{
					SetFocus(node);
					return true;
				}
			}
		}

		// Enter key.
		if (Input.GetKeyDown(KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		
			if (mFocusNode == mNameTextEntry)
			{
				if (string.IsNullOrEmpty(mNameTextEntry.Text))
				{
					mNameTextEntry.SetText(FApp.PlayerData.BugReportName);
				}
				else
				{
					SaveBugReporterName();
					SetFocus(mEmailTextEntry);
				}
			}
			else if (mFocusNode == mEmailTextEntry)
			{
				if (!string.IsNullOrEmpty(mEmailTextEntry.Text))
				{
					SetFocus(mSubjectTextEntry);
				}
			}
			else if (mFocusNode == mSubjectTextEntry)
			{
				if (!string.IsNullOrEmpty(mSubjectTextEntry.Text))
				{
					SetFocus(mDetailsTextEntry);
				}
			}
			else if (mFocusNode == mDetailsTextEntry)
			{
				if (!string.IsNullOrEmpty(mDetailsTextEntry.Text))
				{
					if (mSubmitButton.Enabled)
					{
						SetFocus(mSubmitButton);
					}
					else
					{
						SetFocus(mNameTextEntry);
					}
				}
			}
			else if (mFocusNode == mSubmitButton)
			{
				if (mSubmitButton.Enabled)
				{
					SubmitSupportTicket();
					CloseDialog();
				}
			}

			return true;
		}

		// Escape key.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (mFocusNode == mNameTextEntry)
			{
				FApp.SoundManager.PlaySoundSet("UIButton");

				mNameTextEntry.SetText(FApp.PlayerData.BugReportName);
			}
			else if (mFocusNode is FTextEntry)
			{
				FTextEntry textEntry = mFocusNode as FTextEntry;

				if (!string.IsNullOrEmpty(textEntry.Text))
				{
					FApp.SoundManager.PlaySoundSet("UIButton");

					textEntry.SetText(string.Empty);
				}
				else
				{
					CloseDialog();
				}
			}
			else
			{
				CloseDialog();
			}

			return true;
		}

		return false;
	}

	protected void SaveBugReporterName()
	{
		if (mNameTextEntry == null)
		{
			return;
		}

		if (mNameTextEntry.Text == FApp.PlayerData.BugReportName)
		{
			return;
		}

		FApp.PlayerData.BugReportName = mNameTextEntry.Text;
		FApp.PlayerData.Save();
	}

	public void ScreenShotOn()
	{
		if (OnStage)
		{
			mDialog.Visible = false;
		}
	}

	public void ScreenShotOff()
	{
		if (OnStage)
		{
			mDialog.Visible = true;
		}
	}

    protected void SubmitSupportTicket() 
	{
        if ((mNameTextEntry == null) || (mDetailsTextEntry == null))
		{
			return;
		}

		if (string.IsNullOrEmpty(mNameTextEntry.Text) || string.IsNullOrEmpty(mDetailsTextEntry.Text))
		{
			return;
		}

		SaveBugReporterName();

		// A send that fails (offline, or an error status) drops the ticket, and the dialog closes
		// as it does for a ticket that is not sent.
		try
		{
			SendSupportRequest();
		}
		catch (WebException)
		{
		}
    }

	public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
		{
			return false;
		}

		bool isOk = true;
		// If there are errors in the certificate chain, look at each error to determine the cause.
		if (sslPolicyErrors != SslPolicyErrors.None) {
			for (int i=0; i<chain.ChainStatus.Length; i++) {
				if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown) {
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
					bool chainIsValid = chain.Build ((X509Certificate2)certificate);
					if (!chainIsValid) {
						isOk = false;
					}
				}
			}
		}
		return isOk;
	}

	protected void SendSupportRequest()
	{
		string subject = mSubjectTextEntry.EscapedText;
		string body = mDetailsTextEntry.EscapedText;
		string email = mEmailTextEntry.EscapedText;
		string name = mNameTextEntry.EscapedText;
		
		// Username
		string username = "<unknown>";
		if ((FApp.PlayerMeta != null) && !string.IsNullOrEmpty(FApp.PlayerMeta.UserName))
		{
			username = FApp.PlayerMeta.UserName;
		}

		string operatingSystemString = SystemInfo.operatingSystem;
	
		string uuid = FApp.PlayerData.GetUniqueIdentifier();

		string buildNumberString = FVersionInfo.CoreBuildNumber.ToString();

		string osTag = "pc";
#if UNITY_IOS
	osTag = "ios";
#elif UNITY_ANDROID
		osTag = "android";
#elif UNITY_STANDALONE_WIN
		osTag = "windows";
#elif UNITY_STANDALONE_OSX
		osTag = "mac";
#elif UNITY_STANDALONE_LINUX
		osTag = "linux";
#endif

		string data = "{\"request\":{\"subject\": \"" + subject + "\",\"comment\": {\"body\": \"" + body +
      					"\\n\\nOS Version: " + operatingSystemString +
						"\\n\\nUUID: " + uuid +
						"\\n\\nUsername: " + username +
						"\"},\"requester\": {\"email\": \"" + email + "\",\"name\": \"" + name + "\"},\"tags\": [\"other\", \"ha\", \"" + buildNumberString + "\", \"" + osTag + "\"]}}";
						

		byte[] postBytes = Encoding.UTF8.GetBytes(data);

		string url = "https://support.example/api/v2/requests.json";

		WebRequest webRequest = WebRequest.Create(url);


		webRequest.Method = "POST";
		webRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(string.Format("{0}/token:YOUR_API_TOKEN", email)));
		webRequest.ContentType = "application/json";
		webRequest.ContentLength = postBytes.Length;

		((HttpWebRequest)webRequest).ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

		using(Stream requestStream = webRequest.GetRequestStream())
		{
			requestStream.Write(postBytes, 0, postBytes.Length);
			requestStream.Flush();
		}

    	WebResponse webResponse = webRequest.GetResponse(); 
		using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
		{
			streamReader.ReadToEnd().Trim();
		}
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");

		TransitionOut(mDialog);
	}
}
