/*
 * Defines two commerce request messages and three small store data records, each turning its
 * fields into a byte array and reading them back in the same order through ArrayManager. The two
 * requests derive from BotNetMessage and write a shared header before their one body field. The
 * three records have no header and write only their own fields. Each class runs InitRefTypes from
 * its constructors, so a new object starts with known defaults before any field is set or read.
 */
using System;

namespace NetworkProtocols
{
    public class RequestTargetedOffer : BotNetMessage
    {
        /// <summary>
        /// Leaves SessionToken at whatever BotNetMessage gives it. The other constructor exists for
        /// callers that already hold a session.
        /// </summary>
        public RequestTargetedOffer()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestTargetedOffer(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
 

        public eTargettedOfferType OfferType { get; set; }
        

        /// <summary>
        /// Writes the header, then OfferType. The array from GetNewArray is filled through ref
        /// offSet, so offSet ends as the count of bytes used.
        /// </summary>
        public override Byte[] SerializeMessage()
        {
            Byte[] buffer = ArrayManager.GetNewArray();
            int offSet = 0;

            ArrayManager.WriteUInt32(ref buffer, ref offSet, PacketType);
            ArrayManager.WriteUInt64(ref buffer, ref offSet, SessionToken);
            ArrayManager.WriteUInt64(ref buffer, ref offSet, SecurityToken);
            ArrayManager.WriteUInt32(ref buffer, ref offSet, RequestID);
            // Two zero UInt32 words close the header. DeserializeMessage reads and drops the same
            // two, so the body starts at the matching offset on both sides.
            ArrayManager.WriteUInt32(ref buffer, ref offSet, 0);
            ArrayManager.WriteUInt32(ref buffer, ref offSet, 0);

            ArrayManager.WriteeTargettedOfferType( ref buffer, ref offSet, OfferType );

            // Array.Resize cuts the buffer to offSet, so the unused tail of the array from
            // GetNewArray is not sent.
            Array.Resize(ref buffer, offSet);
            return buffer;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            int offset = 0;

            // Reads must follow the exact order and widths used in SerializeMessage; moving or
            // dropping any read shifts every later field.
            PacketType = ArrayManager.ReadUInt32(data, ref offset);
            SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            RequestID = ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);


            // If data ends before the offer type, the outcome depends on ArrayManager, since no
            // length check is made here.
            OfferType = ArrayManager.ReadeTargettedOfferType( data, ref offset );
        }

        private void InitRefTypes()
        {
            OfferType = eTargettedOfferType.None;
            // RequestID starts at UInt32.MaxValue rather than 0 until a caller assigns one.
            RequestID = UInt32.MaxValue;
        }


        /// <summary>
        /// Written as the first UInt32 of every serialized RequestTargetedOffer, and assigned to
        /// PacketType by both constructors.
        /// </summary>
        public const UInt32 cPacketType = 3782774507;
    }


    /// <summary>
    /// Carries no packet header, so its bytes only make sense inside a message that knows to expect
    /// a price.
    /// </summary>
    public class StoreDataPrice
    {
        public StoreDataPrice()
        {
            InitRefTypes();
        }


        public ePriceCurrencyType CurrencyType { get; set; }
        public Decimal Amount { get; set; }
        

        public Byte[] SerializeMessage()
        {
            Byte[] buffer = ArrayManager.GetNewArray();
            int offSet = 0;
            
            // Currency goes first, then Amount; DeserializeMessage reads in the same order.
            ArrayManager.WriteePriceCurrencyType( ref buffer, ref offSet, CurrencyType );
            ArrayManager.WriteDecimal( ref buffer, ref offSet, Amount );

            Array.Resize( ref buffer, offSet );
            return buffer;
        }

        public void DeserializeMessage(Byte[] data)
        {
            int offset = 0;
            
            CurrencyType = ArrayManager.ReadePriceCurrencyType( data, ref offset );
            Amount = ArrayManager.ReadDecimal(data, ref offset);
        }

        private void InitRefTypes()
        {
            CurrencyType = ePriceCurrencyType.None;
            // A fresh price is currency None with amount 0.
            Amount = 0;
        }
    }
    
    
    /// <summary>
    /// Dates are kept and sent as plain strings; nothing here parses or checks their format or
    /// whether StartDate precedes EndDate.
    /// </summary>
    public class StoreDataDateRange
    {
        public StoreDataDateRange()
        {
            InitRefTypes();
        }


        public String StartDate { get; set; }
        public String EndDate { get; set; }
        

        public Byte[] SerializeMessage()
        {
            Byte[] buffer = ArrayManager.GetNewArray();
            int offSet = 0;
            
            ArrayManager.WriteString( ref buffer, ref offSet, StartDate );
            ArrayManager.WriteString( ref buffer, ref offSet, EndDate );

            Array.Resize(ref buffer, offSet);
            return buffer;
        }

        public void DeserializeMessage(Byte[] data)
        {
            int offset = 0;
            
            StartDate = ArrayManager.ReadString(data, ref offset);
            EndDate = ArrayManager.ReadString(data, ref offset);
        }

        private void InitRefTypes()
        {
            // Empty strings rather than null, so serializing an untouched object passes
            // WriteString a real string.
            StartDate = string.Empty;
            EndDate = string.Empty;
        }
    }

    
    /// <summary>
    /// Pairs a locale with its text, written as two strings in that order.
    /// </summary>
    public class StoreDataLocalizedContent
    {
        public StoreDataLocalizedContent()
        {
            InitRefTypes();
        }


        public String Locale { get; set; }
        public String LocalizedString { get; set; }
        

        public Byte[] SerializeMessage()
        {
            Byte[] buffer = ArrayManager.GetNewArray();
            int offSet = 0;
            
            ArrayManager.WriteString( ref buffer, ref offSet, Locale );
            ArrayManager.WriteString( ref buffer, ref offSet, LocalizedString );

            Array.Resize(ref buffer, offSet);
            return buffer;
        }

        public void DeserializeMessage(Byte[] data)
        {
            int offset = 0;
            
            Locale = ArrayManager.ReadString(data, ref offset);
            LocalizedString = ArrayManager.ReadString(data, ref offset);
        }

        private void InitRefTypes()
        {
            Locale = String.Empty;
            LocalizedString = String.Empty;
        }
    }

    
    /// <summary>
    /// Uses the same header layout as RequestTargetedOffer, but its body is one UInt64 OfferID
    /// instead of an offer type.
    /// </summary>
    public class RequestStoreTransaction : BotNetMessage
    {
        public RequestStoreTransaction()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestStoreTransaction(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
 

        public UInt64 OfferID { get; set; }
        
        
        public override Byte[] SerializeMessage()
        {
            Byte[] buffer = ArrayManager.GetNewArray();
            int offSet = 0;

            ArrayManager.WriteUInt32(ref buffer, ref offSet, PacketType);
            ArrayManager.WriteUInt64(ref buffer, ref offSet, SessionToken);
            ArrayManager.WriteUInt64(ref buffer, ref offSet, SecurityToken);
            ArrayManager.WriteUInt32(ref buffer, ref offSet, RequestID);
            ArrayManager.WriteUInt32(ref buffer, ref offSet, 0);
            ArrayManager.WriteUInt32(ref buffer, ref offSet, 0);

            // OfferID is the only body field. A receiver reads it right after the two zero header
            // words.
            ArrayManager.WriteUInt64( ref buffer, ref offSet, OfferID );

            Array.Resize(ref buffer, offSet);
            return buffer;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            int offset = 0;

            PacketType = ArrayManager.ReadUInt32(data, ref offset);
            SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            RequestID = ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);


            OfferID = ArrayManager.ReadUInt64( data, ref offset );
        }

        private void InitRefTypes()
        {
            // OfferID 0 is the default until a caller sets one, and RequestID follows the same
            // UInt32.MaxValue default as the other request.
            OfferID = 0;
            RequestID = UInt32.MaxValue;
        }


        /// <summary>
        /// Distinct from RequestTargetedOffer's cPacketType. The first UInt32 of the bytes
        /// therefore tells which of the two requests they hold.
        /// </summary>
        public const UInt32 cPacketType = 3796957890;
    }
    
}
