/*
 * Holds result and response shapes for Steam web API calls, with each readable type filling its
 * properties from an XML element through LoadFromXml. Every LoadFromXml returns without changes
 * when the node is null or its name is not the expected element (params, item, player or error),
 * then walks only the direct children, matching names case-sensitively and ignoring unknown ones.
 * Numeric fields go through Convert, so an empty or non-numeric element throws FormatException and
 * an out-of-range value throws OverflowException, leaving fields read before it already set.
 * SteamResultBase carries the common status, message and error for results.
 */
using System.Xml;
using System;

namespace TangoMetaShared {
	public abstract class SteamResultBase {

		public SteamResultStatus Status { get; set; }
		public string Message { get; set; }
		public SteamResponseError Error { get; set; }

		/// <summary>
		/// Only the presence of Error decides; Status is not consulted, so a result with a failing
		/// Status but a null Error reports false.
		/// </summary>
		public bool HasError() {
			return Error != null;
		}
	}

	public class AuthenticateUserTicketResult : SteamResultBase {
		public bool VacBanned { get; set; }
		public bool PublisherBanned { get; set; }
		public ulong SteamID { get; set; }
	}

	public class GetUserInfoResponseParams : ISteamXmlReadable {

		public string State { get; set; }
		public string Country { get; set; }
		public string Currency { get; set; }
		public string Status { get; set; }

		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			if (node.Name != "params") {
				return;
			}
			// A repeated child element overwrites the earlier value, so the last occurrence wins.
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "state") {
					State = n.InnerText;
				} else if (n.Name == "country") {
					Country = n.InnerText;
				} else if (n.Name == "currency") {
					Currency = n.InnerText;
				} else if (n.Name == "status") {
					Status = n.InnerText;
				}
			}
		}
	}

	public class InitTxnResponseParams : ISteamXmlReadable {

		public ulong OrderID { get; set; }
		public ulong TransID { get; set; }
		public string SteamURL { get; set; }

		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			if (node.Name != "params") {
				return;
			}
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "orderid") {
					// Parses as unsigned 64-bit: "123" gives 123, while "-1" throws
					// OverflowException and "" throws FormatException.
					OrderID = Convert.ToUInt64(n.InnerText);
				} else if (n.Name == "transid") {
					TransID = Convert.ToUInt64(n.InnerText);
				} else if (n.Name == "steamurl") {
					SteamURL = n.InnerText;
				}
			}
		}
	}

	public class FinalizeTxnResponseParams : ISteamXmlReadable {

		public ulong OrderID { get; set; }
		public ulong TransID { get; set; }

		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			if (node.Name != "params") {
				return;
			}
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "orderid") {
					OrderID = Convert.ToUInt64(n.InnerText);
				} else if (n.Name == "transid") {
					TransID = Convert.ToUInt64(n.InnerText);
				}
			}
		}
	}

	public class RefundTxnResponseParams : ISteamXmlReadable {

		public ulong OrderID { get; set; }
		public ulong TransID { get; set; }

		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			if (node.Name != "params") {
				return;
			}
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "orderid") {
					OrderID = Convert.ToUInt64(n.InnerText);
				} else if (n.Name == "transid") {
					TransID = Convert.ToUInt64(n.InnerText);
				}
			}
		}
	}

	public class QueryTxnResponseItem : ISteamXmlReadable {
		public uint ItemID { get; set; }
		public uint Qty { get; set; }
		public int Amount { get; set; }
		public int Vat { get; set; }
		public string ItemStatus { get; set; }


		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			// Expects a single item element rather than an enclosing params element, so the caller
			// must pass each item node on its own.
			if (node.Name != "item") {
				return;
			}
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "itemid") {
					ItemID = Convert.ToUInt32(n.InnerText);
				} else if (n.Name == "qty") {
					Qty = Convert.ToUInt32(n.InnerText);
				} else if (n.Name == "amount") {
					// Amount and Vat are signed, so negative values parse; ItemID and Qty reject
					// them with OverflowException.
					Amount = Convert.ToInt32(n.InnerText);
				} else if (n.Name == "vat") {
					Vat = Convert.ToInt32(n.InnerText);
				} else if (n.Name == "itemstatus") {
					ItemStatus = n.InnerText;
				}
			}
		}
	}

	public class GetPlayerSummariesResponsePlayer : ISteamXmlReadable {

		public ulong SteamID { get; set; }
		public int CommunityVisibilityState { get; set; }
		public int ProfileState { get; set; }
		public string PersonaName { get; set; }
		public DateTime LastLogoff { get; set; }
		public string ProfileUrl { get; set; }
		public string Avatar { get; set; }
		public string AvatarMedium { get; set; }
		public string AvatarFull { get; set; }
		public int PersonaState { get; set; }
		public string RealName { get; set; }
		public ulong PrimaryClanID { get; set; }
		public DateTime TimeCreated { get; set; }
		public int PersonaStateFlags { get; set; }
		public string LocCountryCode { get; set; }
		public string LocStateCode { get; set; }
		public int LocCityID { get; set; }

		public GetPlayerSummariesResponsePlayer() {

		}

		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			if (node.Name != "player") {
				return;
			}
			foreach (XmlNode n in node.ChildNodes) {
				// InnerText of an empty element is an empty string, which the numeric cases reject
				// with FormatException.
				string value = n.InnerText;
				switch (n.Name) {
				case "steamid":
					SteamID = Convert.ToUInt64(value);
					break;
				case "communityvisibilitystate":
					CommunityVisibilityState = Convert.ToInt32(value);
					break;
				case "profilestate":
					ProfileState = Convert.ToInt32(value);
					break;
				case "personaname":
					PersonaName = value;
					break;
				case "lastlogoff":
					// Seconds are parsed as a 32-bit int before conversion, so a value past
					// Int32.MaxValue throws OverflowException.
					LastLogoff = FTemporalUtils.FromUnixTimestampSeconds(Convert.ToInt32(value));
					break;
				case "profileurl":
					ProfileUrl = value;
					break;
				case "avatar":
					Avatar = value;
					break;
				case "avatarmedium":
					AvatarMedium = value;
					break;
				case "avatarfull":
					AvatarFull = value;
					break;
				case "personastate":
					PersonaState = Convert.ToInt32(value);
					break;
				case "realname":
					RealName = value;
					break;
				case "primaryclanid":
					PrimaryClanID = Convert.ToUInt64(value);
					break;
				case "timecreated":
					TimeCreated = FTemporalUtils.FromUnixTimestampSeconds(Convert.ToInt32(value));
					break;
				case "personastateflags":
					PersonaStateFlags = Convert.ToInt32(value);
					break;
				case "loccountrycode":
					LocCountryCode = value;
					break;
				case "locstatecode":
					LocStateCode = value;
					break;
				case "loccityid":
					LocCityID = Convert.ToInt32(value);
					break;
				// Unknown tags are skipped; absent tags leave the property at its default, for
				// example DateTime.MinValue for TimeCreated.
				default:
					break;
				}
			}
		}
	}

	/// <summary>
	/// Plain request holder with no XML reading; all values are set by the constructor, though the
	/// setters stay public.
	/// </summary>
	public class InitTxnRequestParams {
		public ulong OrderID { get; set; }
		public string Language { get; set; }
		public string Currency { get; set; }
		public uint ItemID { get; set; }
		public int Amount { get; set; }
		public string Description { get; set; }

		public InitTxnRequestParams(ulong _orderID, string _language, string _currency, uint _itemID, int _amount, string _description) {
			OrderID = _orderID;
			Language = _language;
			Currency = _currency;
			ItemID = _itemID;
			Amount = _amount;
			Description = _description;
		}
	}

	/// <summary>
	/// Filled from an error element; SteamResultBase.HasError depends only on whether such an
	/// object was assigned.
	/// </summary>
	public class SteamResponseError : ISteamXmlReadable {
		public uint ErrorCode { get; set; }
		public string ErrorDesc { get; set; }

		public void LoadFromXml(XmlNode node) {
			if (node == null) {
				return;
			}
			if (node.Name != "error") {
				return;
			}
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "errorcode") {
					// A missing errorcode child leaves ErrorCode at 0.
					ErrorCode = Convert.ToUInt32(n.InnerText);
				} else if (n.Name == "errordesc") {
					ErrorDesc = n.InnerText;
				}
			}
		}
	}
}
