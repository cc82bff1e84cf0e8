/*
 * Tests two setup screens' custom fields: the item class negative-kit flag and the order type
 * negative-quantity reason code. Each test seeds rows with Add, opens the screen graph, makes the
 * selected row Current, and reads field state after raising RowSelected. Saving goes through
 * Save.Press, and stored rows are checked with All<T>.
 */
using System.Linq;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.IN;
using PX.Objects.SO;
using Xunit;

namespace DordaLin.Tests
{
    public class SetupScreensTests : HostTest
    {
        [Fact]
        public void AllowNegativeKitFollowsNegativeQuantity()
        {
            var row = new INItemClass { ItemClassID = 1, NegQty = true };
            // The extension flag is set before Add, so the seeded class starts with both flags on.
            row.GetExtension<CWAKINItemClassExt>().UsrCWAKAllowNegKit = true;
            Add(row);
            var screen = PXGraph.CreateInstance<INItemClassMaint>();
            var itemClass = screen.itemclass.Current = screen.itemclass.Select().First();
            // Enabled is set during RowSelected, so each call raises it again before reading the
            // field state.
            bool Enabled() { screen.itemclass.Cache.RaiseRowSelected(itemClass); return screen.itemclass.Cache.GetStateExt(itemClass, "UsrCWAKAllowNegKit").Enabled; }

            Assert.True(Enabled());
            screen.itemclass.Cache.SetValueExt<INItemClass.negQty>(itemClass, false);
            Assert.False(Enabled());
            screen.Save.Press();

            var saved = Assert.Single(All<INItemClass>());
            Assert.Equal((false, false), (saved.NegQty, saved.GetExtension<CWAKINItemClassExt>().UsrCWAKAllowNegKit));
        }

        [Fact]
        public void OrderTypeReasonCodeIsEnabledRequiredAndLimitedToAssembly()
        {
            Add(new SOOrderType { OrderType = "SO" });
            Add(new ReasonCode { ReasonCodeID = "NEG", Usage = ReasonCodeUsages.AssemblyDisassembly });
            // A reason code with another usage, which the selector check must leave out.
            Add(new ReasonCode { ReasonCodeID = "SALE", Usage = "S" });
            var screen = PXGraph.CreateInstance<SOOrderTypeMaint>();
            var cache = screen.soordertype.Cache;
            var orderType = screen.soordertype.Current = screen.soordertype.Select().First();
            var ext = orderType.GetExtension<CWAKSOOrderTypeExt>();
            bool Enabled() { cache.RaiseRowSelected(orderType); return cache.GetStateExt(orderType, "UsrCWAKNegReasonCode").Enabled; }

            Assert.False(Enabled());
            ext.UsrCWAKUseNegQtyInKits = true;
            screen.soordertype.Update(orderType);
            Assert.True(Enabled());

            Assert.Throws<PXRowPersistingException>(() => screen.Save.Press());
            Assert.Equal(CWAKMessages.ReasonCodeRequired, cache.GetStateExt(orderType, "UsrCWAKNegReasonCode").Error);
            Assert.Null(Assert.Single(All<SOOrderType>()).GetExtension<CWAKSOOrderTypeExt>().UsrCWAKUseNegQtyInKits);

            Assert.Equal(new[] { "NEG" }, cache.SelectorRows(orderType, "UsrCWAKNegReasonCode").Cast<ReasonCode>().Select(r => r.ReasonCodeID));
            ext.UsrCWAKNegReasonCode = "NEG";
            screen.Save.Press();
            Assert.Equal("NEG", Assert.Single(All<SOOrderType>()).GetExtension<CWAKSOOrderTypeExt>().UsrCWAKNegReasonCode);
        }
    }
}
