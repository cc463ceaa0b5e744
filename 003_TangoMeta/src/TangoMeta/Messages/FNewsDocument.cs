/*
 * Holds one news entry and serializes it field by field through IBinReadWrite, with a version word
 * first. BinRead must take the fields in exactly the order BinWrite writes them. Version 0 bodies
 * lack UnpublishOn and IsSticky, so those two get defaults instead. A version higher than the
 * known one makes BinRead return false. Any exception from the reader is logged with the version
 * and document ID and then rethrown.
 */
using System;
using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class FNewsDocument: IBinReadWrite {
		/// <summary>
		/// The first version whose bodies include UnpublishOn and IsSticky. It equals
		/// cCurrentVersion, so every body written now contains both.
		/// </summary>
		private const uint UnpublishVersion	= 1;
		private const uint cCurrentVersion	= 1;
		/// <summary>
		/// Set from the wire on read; BinWrite ignores it and always writes cCurrentVersion.
		/// </summary>
		public  uint Version { get; set; }

		public int	NewsDocumentID				{ get; set; }
		public int	ClientMinVersion			{ get; set; }
		public int	ClientMaxVersion			{ get; set; }
		public string	BuildVariant			{ get; set; }
		public string	Branch					{ get; set; }
		public string	Platform				{ get; set; }
		public string	LocaleID				{ get; set; }
		public string	LanguageID				{ get; set; }
		public string	Permalink				{ get; set; }
		public long		CASValue				{ get; set; }
		public DateTime	CreatedOn				{ get; set; }
		public DateTime	UpdatedOn				{ get; set; }
		public DateTime	PublishedOn				{ get; set; }
		public DateTime	UnpublishOn				{ get; set; }
		public bool		IsSticky				{ get; set; }
		public bool		IsEnabled				{ get; set; }
		public bool		DisplayInNewsBox		{ get; set; }
		public string	Title					{ get; set; }
		public string	SubHeader				{ get; set; }
		public string	ThumbnailPath			{ get; set; }
		public string	MobileThumbnailPath		{ get; set; }
		public string	HeaderImgPath			{ get; set; }
		public string	ExplorePageColspan		{ get; set; }
		public string	PostType				{ get; set; }
		public string	Preview					{ get; set; }
		public string	Body					{ get; set; }

		public bool BinRead(FBinReader reader) {
            try
            {
                Version = reader.ReadUInt();
                if (Version > cCurrentVersion)
                {
                    FCore.Warning("FNewsDocument packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
                    return false;
                }
                NewsDocumentID = reader.ReadInt();
                ClientMinVersion = reader.ReadInt();
                ClientMaxVersion = reader.ReadInt();
                BuildVariant = reader.ReadString();
                Branch = reader.ReadString();
                Platform = reader.ReadString();
                LocaleID = reader.ReadString();
                LanguageID = reader.ReadString();
                Permalink = reader.ReadString();
                CASValue = reader.ReadLong();
                CreatedOn = reader.ReadDateTime();
                UpdatedOn = reader.ReadDateTime();
                PublishedOn = reader.ReadDateTime();
                // Example: a version 0 body has no unpublish time, so UnpublishOn becomes
                // PublishedOn plus 20 years and IsSticky becomes false. A version 1 body reads
                // both values from the stream.
                if (Version >= UnpublishVersion)
                {
                    UnpublishOn = reader.ReadDateTime();
                    IsSticky = reader.ReadBool();
                }
                else
                {
                    UnpublishOn = PublishedOn.AddYears(20);
                    IsSticky = false;
                }
                // From this field on, the layout is the same for every version.
                IsEnabled = reader.ReadBool();
                DisplayInNewsBox = reader.ReadBool();
                Title = reader.ReadString();
                SubHeader = reader.ReadString();
                ThumbnailPath = reader.ReadString();
                MobileThumbnailPath = reader.ReadString();
                HeaderImgPath = reader.ReadString();
                ExplorePageColspan = reader.ReadString();
                PostType = reader.ReadString();
                Preview = reader.ReadString();
                Body = reader.ReadString();
                return true;
            }
            catch(Exception e)
            {
                // Version and NewsDocumentID show how far the read got; if it failed before the ID
                // was read, the ID still holds its earlier value.
                FCore.Error(String.Format("FNewsDocument.BinRead threw exception: {0}.  Version={1}. NewsDocumentID={2}.  Rethrowing.",
                    e.Message, Version, NewsDocumentID));
                // Rethrown so the caller sees the failure; ResponseGetNews catches it, logs it
                // again and rethrows.
                throw;
            }
		}

		/// <summary>
		/// Always writes the current layout, including UnpublishOn and IsSticky, whatever Version
		/// holds.
		/// </summary>
		public void BinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
			writer.Write(NewsDocumentID);
			writer.Write(ClientMinVersion);
			writer.Write(ClientMaxVersion);
			writer.Write(BuildVariant);
			writer.Write(Branch);
			writer.Write(Platform);
			writer.Write(LocaleID);
			writer.Write(LanguageID);
			writer.Write(Permalink);
			writer.Write(CASValue);
			writer.Write(CreatedOn);
			writer.Write(UpdatedOn);
			writer.Write(PublishedOn);
			writer.Write(UnpublishOn);
			writer.Write(IsSticky);
			writer.Write(IsEnabled);
			writer.Write(DisplayInNewsBox);
			writer.Write(Title);
			writer.Write(SubHeader);
			writer.Write(ThumbnailPath);
			writer.Write(MobileThumbnailPath);
			writer.Write(HeaderImgPath);
			writer.Write(ExplorePageColspan);
			writer.Write(PostType);
			writer.Write(Preview);
			writer.Write(Body);
		}
	}
}
