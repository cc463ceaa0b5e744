/*
 * Holds a transaction query response and fills it from a "params" XML element. LoadFromXml reads
 * each child once, parsing text into properties and passing each "item" under "items" to
 * QueryTxnResponseItem.LoadFromXml before appending it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TangoSim;


namespace TangoMetaShared
{
    public class QueryTxnResponseParams : ISteamXmlReadable
    {
        public ulong OrderID { get; set; }
        public ulong TransID { get; set; }
        public ulong SteamID { get; set; }
        public string Status { get; set; }
        public string Currency { get; set; }
        public DateTime Time { get; set; }
        public List<QueryTxnResponseItem> Items { get; set; }
        /// <summary>
        /// Returns 0 if Items has been set to null, which keeps GetItem's range check valid.
        /// </summary>
        public int NumItems { get { return (Items == null ? 0 : Items.Count); } }
        public QueryTxnResponseItem GetItem(int index)
        {
            QueryTxnResponseItem ret = null;
            // An index out of range, such as a negative one or any index on an empty list, gives
            // null instead of throwing.
            if ((index >= 0) && (index < NumItems))
            { ret = Items[index]; }
            return ret;
        }

        public QueryTxnResponseParams()
        {
            Items = new List<QueryTxnResponseItem>();
        }

        #region ISteamXmlReadable Members

        public void LoadFromXml(XmlNode node)
        {
            // A null node, or one with another name, leaves every property unchanged.
            if (node == null)
            { return; }
            else if (node.Name != "params")
            { return; }

            foreach (XmlNode child in node.ChildNodes)
            {
                // Names must match exactly, and unknown children are skipped. Convert.ToUInt64
                // throws on empty or non-numeric text.
                if (child.Name == "orderid")
                { OrderID = Convert.ToUInt64(child.InnerText); }
                else if (child.Name == "transid")
                { TransID = Convert.ToUInt64(child.InnerText); }
                else if (child.Name == "steamid")
                { SteamID = Convert.ToUInt64(child.InnerText); }
                else if (child.Name == "status")
                { Status = child.InnerText; }
                else if (child.Name == "currency")
                { Currency = child.InnerText; }
                else if (child.Name == "time")
                { Time = Convert.ToDateTime(child.InnerText); }
                else if (child.Name == "items")
                {
                    foreach (XmlNode gchild in child.ChildNodes)
                    {
                        if (gchild.Name != "item")
                        { continue; }

                        QueryTxnResponseItem item = new QueryTxnResponseItem();
                        item.LoadFromXml(gchild);
                        // Items is not cleared before loading, so a second load adds its items
                        // after the first load's items.
                        Items.Add(item);
                    }
                }
            }
        }

        #endregion
    }
}
