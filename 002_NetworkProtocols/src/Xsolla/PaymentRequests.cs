/*
 * Request types for the paystation API. Each subclass of BaseWWWRequest supplies an endpoint path
 * through GetMethod and turns the JSON response into one typed object through ParseResult,
 * returned as a one-element array. The int given to each constructor is passed straight to the
 * base class. Subscriptions, virtual items, utils and price points each have their own parser
 * class.
 */
using UnityEngine;
using System.Runtime.Serialization.Json;
using SimpleJSON;
using MCSimpleLib;
using TangoSim;


namespace Xsolla {
    public class RequestSubscriptions : BaseWWWRequest
    {
        public RequestSubscriptions(int type) : base(type) { }

        protected override string GetMethod()
        {
            return "/paystation2/api/recurring";
        }

        protected override object[] ParseResult(JSONNode rootNode)
        {
            // The as-cast gives null if Parse returns some other type, and that null becomes the
            // array's single element; the other requests follow the same pattern.
            XsollaSubscriptions subscription = new XsollaSubscriptions().Parse(rootNode) as XsollaSubscriptions;
            return new object[] { subscription };
        }
    }

    public class RequestGoods : BaseWWWRequest
    {
        public RequestGoods(int type) : base(type) { }

        protected override string GetMethod()
        {
            return "/paystation2/api/virtualitems/items";
        }

        protected override object[] ParseResult(JSONNode rootNode)
        {
            XsollaGoodsManager gm = new XsollaGoodsManager().Parse(rootNode) as XsollaGoodsManager;

            return new object[] { gm };
        }
    }

    public class RequestUtils : BaseWWWRequest
    {
        public RequestUtils(int type) : base(type) { }

        protected override string GetMethod()
        {
            return "/paystation2/api/utils";
        }

        protected override object[] ParseResult(JSONNode rootNode)
        {
            XsollaUtils utils = new XsollaUtils().Parse(rootNode) as XsollaUtils;

            return new object[] { utils };
        }
    }

    public class RequestPricepoints : BaseWWWRequest
    {
        public RequestPricepoints(int type) : base(type) { }

        protected override string GetMethod()
        {
            return "/paystation2/api/pricepoints";
        }

        protected override object[] ParseResult(JSONNode rootNode)
        {
            XsollaPricepointsManager pm = new XsollaPricepointsManager().Parse(rootNode) as XsollaPricepointsManager;
            return new object[] { pm };
        }
    }
}
