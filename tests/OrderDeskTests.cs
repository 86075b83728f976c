using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class OrderDeskTests {
    static string NewPath(){var dir=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());Directory.CreateDirectory(dir);return Path.Combine(dir,"orders.xml");}
    [Fact] public void SelfCheckSavesItsRowAndExitsZero(){
        var path=NewPath();Assert.Equal(0,OrderDesk.Main(new[]{"--self-check","--data",path}));
        Assert.Equal("456",XDocument.Load(path).Root.Elements("order").Single(x=>(string)x.Attribute("id")=="self-check").Element("amount").Value);
    }
}
