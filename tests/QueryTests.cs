/*
 * Exercises the OrderDto query helpers over a three-row list in which ID 1 occurs in both
 * companies 01 and 02, so each lookup must filter by COMP_NO as well as by key. The tests cover
 * IDNO-or-ID matching, lookups that also check CHANGE_NUM and ACTIVEYN, and the helpers that set
 * the active flag and copy the modifier fields.
 */
using System.Collections.Generic;
using System.Linq;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Data;
using Xunit;

namespace Backend.Tests
{
    public class OrderDto : BaseDto
    {
        public string CODE { get; set; }
    }

    public class QueryTests
    {
        /// <summary>
        /// Each call builds fresh objects, so a test that changes a row leaves other tests' data
        /// alone; row 2 is the only inactive one and has CHANGE_NUM -1.
        /// </summary>
        static List<OrderDto> Orders() => new List<OrderDto>
        {
            new OrderDto { COMP_NO = "01", ID = 1, IDNO = "A-1", CHANGE_NUM = 3, ACTIVEYN = "Y", CODE = "X" },
            new OrderDto { COMP_NO = "01", ID = 2, IDNO = "A-2", CHANGE_NUM = -1, ACTIVEYN = "N", CODE = "Y" },
            new OrderDto { COMP_NO = "02", ID = 1, IDNO = "B-1", CHANGE_NUM = 3, ACTIVEYN = "Y", CODE = "X" }
        };

        [Fact]
        public void WhereIdOrNo_PrefersIdnoAndFallsBackToId()
        {
            var orders = Orders().AsQueryable();

            // A non-blank IDNO decides the match even though ID 1 is also given, so A-2 yields ID
            // 2.
            Assert.Equal(2, orders.WhereIdOrNo(new OrderDto { COMP_NO = "01", ID = 1, IDNO = "A-2" }).Single().ID);
            // A whitespace IDNO counts as blank, and the lookup falls back to ID 1 in company 01.
            Assert.Equal("A-1", orders.WhereIdOrNo(new OrderDto { COMP_NO = "01", ID = 1, IDNO = " " }).Single().IDNO);
        }

        [Fact]
        public void FindByUpdate_MatchesCompanyIdVersionAndActiveFlag()
        {
            var orders = Orders();

            Assert.Equal("A-1", orders.FindByUpdate(new OrderDto { COMP_NO = "01", ID = 1, CHANGE_NUM = 3 }).IDNO);
            // A stale version (2 against the stored 3) finds nothing.
            Assert.Null(orders.FindByUpdate(new OrderDto { COMP_NO = "01", ID = 1, CHANGE_NUM = 2 }));
            // With a null version, row 2 is found once the active check is off or expects N, so
            // here it is the default check, which wants Y, that hides it.
            Assert.Null(orders.FindByUpdate("01", 2, null));
            Assert.Equal("A-2", orders.FindByUpdate("01", 2, null, checkActive: false).IDNO);
            Assert.Equal("A-2", orders.FindByUpdate("01", 2, null, activeYN: "N").IDNO);
        }

        [Fact]
        public void FindByIdAndFindByColumn_StayInTheCompany()
        {
            var orders = Orders();

            Assert.Equal("B-1", orders.FindById("02", 1).IDNO);
            Assert.Null(orders.FindById(new OrderDto { COMP_NO = "03", ID = 1 }));
            Assert.Equal("B-1", orders.AsQueryable().FindByColumn("02", "CODE", "X").IDNO);
            Assert.Null(orders.AsQueryable().FindByColumn("02", "CODE", "Y"));
        }

        [Fact]
        public void MarkActivedAndUnActived_SetTheFlagAndTheModifier()
        {
            var order = Orders()[1];
            var by = new OrderDto { COMP_NO = "01", MOD_DEPT = "D1", MOD_USER = "U1" };

            DataExtenstions.MarkActived(null, order, by);
            Assert.Equal(new[] { "Y", "01", "D1", "U1" }, new[] { order.ACTIVEYN, order.COMP_NO, order.MOD_DEPT, order.MOD_USER });
            // This overload takes the company, department and user as strings; both overloads also
            // overwrite COMP_NO and accept null as their first argument.
            DataExtenstions.MarkUnActived(null, order, "02", "D2", "U2");
            Assert.Equal(new[] { "N", "02", "D2", "U2" }, new[] { order.ACTIVEYN, order.COMP_NO, order.MOD_DEPT, order.MOD_USER });
        }
    }
}
