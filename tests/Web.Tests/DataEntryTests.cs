using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Seagull.Web.BarTender.PrintPortal.DataEntry;
using Xunit;

namespace Web.Tests
{
    /// <summary>A data-entry control built from its form and data-source elements, as the print form builds it.</summary>
    public class DataEntryTests
    {
        [Fact]
        public void OneSidedRangeOfAnOffsetValueKeepsItsOpenSide()
        {
            var control = new DataEntryEditControl(null, XElement.Parse("<EditControl Name='Quantity' Lines='1' />"),
                XElement.Parse("<EmbeddedDataSource><Transforms><NumericOffsetTransform SourceType='Constant' Offset='5' />" +
                    "<NumericRangeCheckingTransform ValueEnd='100' /></Transforms></EmbeddedDataSource>"), DataEntryControl.ReadingOrders.LeftToRight, Path.GetTempPath());
            var properties = (IDictionary<string, object>)control.Properties;
            Assert.Equal(decimal.MinValue, properties["MinimumValue"]);
            Assert.Equal(95m, properties["MaximumValue"]);
        }
    }
}
