// Stand-in for the host ERP framework (PX.Objects row types): not the real framework. Only the row
// types and fields that the package and the stand-in graphs use.
using System;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.Objects.CS
{
    public class ReasonCode : PXBqlTable, IBqlTable
    {
        public abstract class reasonCodeID : BqlString.Field<reasonCodeID> { }
        [PXDBString(20, IsKey = true)] public string ReasonCodeID { get; set; }
        public abstract class usage : BqlString.Field<usage> { }
        public string Usage { get; set; }
    }
    public static class ReasonCodeUsages
    {
        public const string AssemblyDisassembly = "A";
        public class assemblyDisassembly : BqlString.Constant<assemblyDisassembly> { public assemblyDisassembly() : base(AssemblyDisassembly) { } }
    }
    public class Carrier : PXBqlTable, IBqlTable
    {
        public abstract class carrierID : BqlString.Field<carrierID> { }
        [PXDBString(15, IsKey = true)] public string CarrierID { get; set; }
    }
}

namespace PX.Objects.AR
{
    public class Customer : PXBqlTable, IBqlTable
    {
        public abstract class bAccountID : BqlInt.Field<bAccountID> { }
        [PXDBInt(IsKey = true)] public int? BAccountID { get; set; }
    }
}

namespace PX.Objects.IN
{
    public class InventoryItem : PXBqlTable, IBqlTable
    {
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }
        [PXDBInt(IsKey = true)] public int? InventoryID { get; set; }
        public string InventoryCD { get; set; }
        public string Descr { get; set; }
        public abstract class kitItem : BqlBool.Field<kitItem> { }
        public bool? KitItem { get; set; }
        public int? ItemClassID { get; set; }
        public class PK : PrimaryKeyOf<InventoryItem>.By<inventoryID> { public static InventoryItem Find(PXGraph graph, int? inventoryID) => FindBy(graph, inventoryID); }
    }
    public class INItemClass : PXBqlTable, IBqlTable
    {
        public abstract class itemClassID : BqlInt.Field<itemClassID> { }
        [PXDBInt(IsKey = true)] public int? ItemClassID { get; set; }
        public abstract class negQty : BqlBool.Field<negQty> { }
        public bool? NegQty { get; set; }
        public class PK : PrimaryKeyOf<INItemClass>.By<itemClassID> { public static INItemClass Find(PXGraph graph, int? itemClassID) => FindBy(graph, itemClassID); }
    }
    public class INKitSpecHdr : PXBqlTable, IBqlTable
    {
        public abstract class kitInventoryID : BqlInt.Field<kitInventoryID> { }
        [PXDBInt(IsKey = true)] public int? KitInventoryID { get; set; }
        public abstract class revisionID : BqlString.Field<revisionID> { }
        [PXDBString(10, IsKey = true)] public string RevisionID { get; set; }
    }
    public class INKitSpecStkDet : PXBqlTable, IBqlTable
    {
        public abstract class kitInventoryID : BqlInt.Field<kitInventoryID> { }
        [PXDBInt(IsKey = true)] public int? KitInventoryID { get; set; }
        public abstract class revisionID : BqlString.Field<revisionID> { }
        [PXDBString(10, IsKey = true)] public string RevisionID { get; set; }
        [PXDBInt(IsKey = true)] public int? LineNbr { get; set; }
        public int? CompInventoryID { get; set; }
        public decimal? DfltCompQty { get; set; }
        public string UOM { get; set; }
    }
    /// <summary>
    /// INRegister has an empty body in this stub, with no fields or keys, unlike the real inventory
    /// document header.
    /// </summary>
    public class INRegister : PXBqlTable, IBqlTable { }
    public class INKitRegister : PXBqlTable, IBqlTable
    {
        public abstract class docType : BqlString.Field<docType> { }
        [PXDBString(1, IsKey = true)] public string DocType { get; set; }
        public abstract class refNbr : BqlString.Field<refNbr> { }
        [PXDBString(15, IsKey = true), AutoNumber] public string RefNbr { get; set; }
        public string TranDocType { get; set; }
        public int? InventoryID { get; set; }
        public abstract class kitInventoryID : BqlInt.Field<kitInventoryID> { }
        public int? KitInventoryID { get => InventoryID; set => InventoryID = value; }
        public DateTime? TranDate { get; set; }
        public int? BranchID { get; set; }
        public int? TranBranchID { get; set; }
        public int? SiteID { get; set; }
        public int? LocationID { get; set; }
        public string UOM { get; set; }
        public string KitRevisionID { get; set; }
        public decimal? Qty { get; set; }
        [PXDefault(1)] public int? KitLineNbr { get; set; }
        public string ReasonCode { get; set; }
        [PXDefault(true)] public bool? Hold { get; set; }
        [PXDefault(false)] public bool? Released { get; set; }
    }
    public class INComponentTran : PXBqlTable, IBqlTable
    {
        public abstract class docType : BqlString.Field<docType> { }
        [PXDBString(1, IsKey = true)] public string DocType { get; set; }
        public abstract class refNbr : BqlString.Field<refNbr> { }
        [PXDBString(15, IsKey = true)] public string RefNbr { get; set; }
        public abstract class lineNbr : BqlInt.Field<lineNbr> { }
        [PXDBInt(IsKey = true)] public int? LineNbr { get; set; }
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }
        public int? InventoryID { get; set; }
        public int? SubItemID { get; set; }
        public int? SiteID { get; set; }
        public int? LocationID { get; set; }
        public string UOM { get; set; }
        public decimal? Qty { get; set; }
        public string TranDesc { get; set; }
        public string ReasonCode { get; set; }
    }
    public class INSite : PXBqlTable, IBqlTable
    {
        public abstract class siteID : BqlInt.Field<siteID> { }
        [PXDBInt(IsKey = true)] public int? SiteID { get; set; }
        public abstract class branchID : BqlInt.Field<branchID> { }
        public int? BranchID { get; set; }
        public int? ReceiptLocationID { get; set; }
        public int? ShipLocationID { get; set; }
    }
    public class INItemSite : PXBqlTable, IBqlTable
    {
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }
        [PXDBInt(IsKey = true)] public int? InventoryID { get; set; }
        public abstract class siteID : BqlInt.Field<siteID> { }
        [PXDBInt(IsKey = true)] public int? SiteID { get; set; }
        public int? DfltReceiptLocationID { get; set; }
        public int? DfltShipLocationID { get; set; }
    }
    public class INLocationStatus : PXBqlTable, IBqlTable
    {
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }
        [PXDBInt(IsKey = true)] public int? InventoryID { get; set; }
        public abstract class subItemID : BqlInt.Field<subItemID> { }
        [PXDBInt(IsKey = true)] public int? SubItemID { get; set; }
        public abstract class siteID : BqlInt.Field<siteID> { }
        [PXDBInt(IsKey = true)] public int? SiteID { get; set; }
        public abstract class locationID : BqlInt.Field<locationID> { }
        [PXDBInt(IsKey = true)] public int? LocationID { get; set; }
        public decimal? QtyOnHand { get; set; }
        public decimal? QtyHardAvail { get; set; }
        public class PK : PrimaryKeyOf<INLocationStatus>.By<inventoryID, subItemID, siteID, locationID>
        {
            public static INLocationStatus Find(PXGraph graph, int? inventoryID, int? subItemID, int? siteID, int? locationID) => FindBy(graph, inventoryID, subItemID, siteID, locationID);
        }
    }
    /// <summary>A unit of an item: quantities in it are the base quantity divided by UnitRate.</summary>
    public class INUnit : PXBqlTable, IBqlTable
    {
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }
        [PXDBInt(IsKey = true)] public int? InventoryID { get; set; }
        public abstract class fromUnit : BqlString.Field<fromUnit> { }
        [PXDBString(6, IsKey = true)] public string FromUnit { get; set; }
        public decimal? UnitRate { get; set; }
    }
    public static class INDocType
    {
        public const string Production = "P";
        public const string Disassembly = "D";
        public class production : BqlString.Constant<production> { public production() : base(Production) { } }
    }
    public enum INPrecision { NOROUNDING, QUANTITY }
    public class INUnitAttribute : PXEventSubscriberAttribute
    {
        /// <summary>
        /// Unlike Acumatica, this stub ignores the precision argument, so INPrecision.QUANTITY does
        /// no rounding. It also always divides by UnitRate, whatever the unit's multiply-or-divide
        /// setting, and returns the value unchanged when no INUnit row matches or the rate is 0.
        /// Example: 3 base units in a unit of rate 2 give 1.5.
        /// </summary>
        public static decimal ConvertFromBase(PXCache sender, int? inventoryID, string uom, decimal value, INPrecision precision) =>
            PXSelect<INUnit, Where<INUnit.inventoryID, Equal<Required<INUnit.inventoryID>>, And<INUnit.fromUnit, Equal<Required<INUnit.fromUnit>>>>>
                .Select(sender.Graph, inventoryID, uom).TopFirst?.UnitRate is decimal rate and not 0m ? value / rate : value;
    }
}

namespace PX.Objects.SO
{
    public class SOOrderType : PXBqlTable, IBqlTable
    {
        public abstract class orderType : BqlString.Field<orderType> { }
        [PXDBString(2, IsKey = true)] public string OrderType { get; set; }
        public class PK : PrimaryKeyOf<SOOrderType>.By<orderType> { public static SOOrderType Find(PXGraph graph, string orderType) => FindBy(graph, orderType); }
    }
    public static class SOOrderStatus
    {
        public const string Open = "N";
        public class open : BqlString.Constant<open> { public open() : base(Open) { } }
    }
    public class SOOrder : PXBqlTable, IBqlTable
    {
        public abstract class orderType : BqlString.Field<orderType> { }
        [PXDBString(2, IsKey = true)] public string OrderType { get; set; }
        public abstract class orderNbr : BqlString.Field<orderNbr> { }
        [PXDBString(15, IsKey = true)] public string OrderNbr { get; set; }
        public abstract class status : BqlString.Field<status> { }
        public string Status { get; set; }
        public abstract class customerID : BqlInt.Field<customerID> { }
        public int? CustomerID { get; set; }
        public abstract class shipVia : BqlString.Field<shipVia> { }
        public string ShipVia { get; set; }
        public abstract class defaultSiteID : BqlInt.Field<defaultSiteID> { }
        public int? DefaultSiteID { get; set; }
        public abstract class shipSeparately : BqlBool.Field<shipSeparately> { }
        /// <summary>
        /// These five field classes have no property behind them in this stub, unlike the real
        /// SOOrder, which stores these values.
        /// </summary>
        public abstract class minSchedOrderDate : BqlDateTime.Field<minSchedOrderDate> { }
        public abstract class requestDate : BqlDateTime.Field<requestDate> { }
        public abstract class shipDate : BqlDateTime.Field<shipDate> { }
        public abstract class expireDate : BqlDateTime.Field<expireDate> { }
        public static class FK
        {
            public class Carrier : KeyRelation<shipVia, PX.Objects.CS.Carrier.carrierID> { }
            public class Customer : KeyRelation<customerID, PX.Objects.AR.Customer.bAccountID> { }
        }
    }
    public class SOLine : PXBqlTable, IBqlTable
    {
        public abstract class orderType : BqlString.Field<orderType> { }
        [PXDBString(2, IsKey = true)] public string OrderType { get; set; }
        public abstract class orderNbr : BqlString.Field<orderNbr> { }
        [PXDBString(15, IsKey = true)] public string OrderNbr { get; set; }
        public abstract class lineNbr : BqlInt.Field<lineNbr> { }
        [PXDBInt(IsKey = true)] public int? LineNbr { get; set; }
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }
        public int? InventoryID { get; set; }
        public int? SiteID { get; set; }
        public string UOM { get; set; }
        public decimal? OpenQty { get; set; }
        public bool? Completed { get; set; }
        public int? CostCenterID { get; set; }
        public static class FK { public class InventoryItem : KeyRelation<inventoryID, PX.Objects.IN.InventoryItem.inventoryID> { } }
    }
    public class SOOrderSite : PXBqlTable, IBqlTable
    {
        public abstract class orderType : BqlString.Field<orderType> { }
        [PXDBString(2, IsKey = true)] public string OrderType { get; set; }
        public abstract class orderNbr : BqlString.Field<orderNbr> { }
        [PXDBString(15, IsKey = true)] public string OrderNbr { get; set; }
        public abstract class siteID : BqlInt.Field<siteID> { }
        [PXDBInt(IsKey = true)] public int? SiteID { get; set; }
        public abstract class openLineCntr : BqlInt.Field<openLineCntr> { }
        public int? OpenLineCntr { get; set; }
        public abstract class openShipmentCntr : BqlInt.Field<openShipmentCntr> { }
        public int? OpenShipmentCntr { get; set; }
        public static class FK { public class Site : KeyRelation<siteID, PX.Objects.IN.INSite.siteID> { } }
    }
    public class SOShipment : PXBqlTable, IBqlTable
    {
        public abstract class shipmentNbr : BqlString.Field<shipmentNbr> { }
        [PXDBString(15, IsKey = true), AutoNumber] public string ShipmentNbr { get; set; }
        public int? SiteID { get; set; }
        public DateTime? ShipDate { get; set; }
    }
    public class SOOrderShipment : PXBqlTable, IBqlTable
    {
        public abstract class shipmentNbr : BqlString.Field<shipmentNbr> { }
        [PXDBString(15, IsKey = true)] public string ShipmentNbr { get; set; }
        public abstract class orderType : BqlString.Field<orderType> { }
        [PXDBString(2, IsKey = true)] public string OrderType { get; set; }
        public abstract class orderNbr : BqlString.Field<orderNbr> { }
        [PXDBString(15, IsKey = true)] public string OrderNbr { get; set; }
        public abstract class siteID : BqlInt.Field<siteID> { }
        public int? SiteID { get; set; }
    }
    public class SOParamFilter : PXBqlTable, IBqlTable
    {
        public DateTime? ShipDate { get; set; }
        public int? SiteID { get; set; }
    }
    public class SOOrderFilter : PXBqlTable, IBqlTable
    {
        public string Action { get; set; }
        public abstract class shipmentDate : BqlDateTime.Field<shipmentDate> { }
        public DateTime? ShipmentDate { get; set; }
        public abstract class siteID : BqlInt.Field<siteID> { }
        public int? SiteID { get; set; }
        public abstract class schedOrderDate : BqlDateTime.Field<schedOrderDate> { }
        public DateTime? SchedOrderDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// As on SOOrder, dateSel, carrierPluginID and shipVia have no backing property in this
        /// stub, unlike the real filter.
        /// </summary>
        public abstract class dateSel : BqlString.Field<dateSel> { }
        public abstract class carrierPluginID : BqlString.Field<carrierPluginID> { }
        public abstract class shipVia : BqlString.Field<shipVia> { }
    }
    /// <summary>
    /// Empty body: in this stub the attribute adds no site lookup, unlike the real one, which is a
    /// selector.
    /// </summary>
    public class OrderSiteSelectorAttribute : PXEventSubscriberAttribute { }
}
