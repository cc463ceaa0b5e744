/*
 * Holds one local store price: country, ISO currency code and decimal price, which fill the
 * country, currency and amount of the token request. BinRead keeps the version it reads in
 * BinaryVersion. BinWrite always writes the current version constant, so a read-then-write round
 * trip stamps version 0.
 */
namespace TangoMeta
{
    public class XsollaLocalPrice : IBinReadWrite
    {
        const uint cCurrentBinaryVersion = 0;

        public uint BinaryVersion
        {
            get;
            protected set;
        }
        public string Country
        {
            get;
            set;
        }
        public string ISOCurrency
        {
            get;
            set;
        }
        public decimal Price
        {
            get;
            set;
        }

        public bool BinRead(FBinReader reader)
        {
            BinaryVersion = reader.ReadUInt();

            Country = reader.ReadNullableString();
            ISOCurrency = reader.ReadNullableString();

            Price = reader.ReadDecimal();

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion); // BinaryVersion

            writer.WriteNullableString(Country);
            writer.WriteNullableString(ISOCurrency);

            writer.Write(Price);
        }
    }
}
