/*
 * Tests the order desk window and its XML-backed store end to end. Each test seeds a temporary
 * orders.xml, then either opens the form or calls Main, works the controls through the helpers,
 * and checks the grid, the summary cards and the bytes left on disk. Controls are looked up by
 * type and caption, so the tests depend on the form's control order and texts. Modal steps go
 * through Drive, which needs its steps in the order the dialogs appear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

public class OrderDeskTests {
    const string Dialog="جزئیات سفارش نمایشی";
    /// <summary>
    /// Every call makes its own random directory, so no two tests share a data file. The file is
    /// not created here, which lets tests cover a start on a missing file.
    /// </summary>
    static string NewPath(){var dir=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());Directory.CreateDirectory(dir);return Path.Combine(dir,"orders.xml");}
    static string Row(string id,string name,string customer,string status,long amount){return new XElement("order",new XAttribute("id",id),new XElement("name",name),new XElement("customer",customer),new XElement("status",status),new XElement("amount",amount)).ToString();}
    static string Seed(params string[] rows){var path=NewPath();File.WriteAllText(path,"<orders>"+string.Concat(rows)+"</orders>");return path;}
    /// <summary>
    /// Show followed by DoEvents lets pending window messages run before the test reads controls;
    /// the focus check in the search test needs a shown window.
    /// </summary>
    static OrderDesk Open(string path){var form=new OrderDesk(new OrderStore(path));form.Show();Application.DoEvents();return form;}
    /// <summary>
    /// Walks depth-first with each parent before its children, so First in Find returns the
    /// earliest match in that order.
    /// </summary>
    static IEnumerable<Control> All(Control c){return c.Controls.Cast<Control>().SelectMany(x=>new[]{x}.Concat(All(x)));}
    static T Find<T>(Control c,string text=null) where T:Control{return All(c).OfType<T>().First(x=>text==null||x.Text==text);}
    /// <summary>
    /// Only rows the grid currently shows are read, so this reflects search and status filtering.
    /// </summary>
    static string[] Names(Form form){return Find<DataGridView>(form).Rows.Cast<DataGridViewRow>().Select(r=>(string)r.Cells[0].Value).ToArray();}
    /// <summary>
    /// The cards are the bottom-docked labels inside the first TableLayoutPanel. The search test
    /// shows they count all rows whatever the filter: three orders give "3", two of them
    /// in-progress give "2", and 5+7+9 gives "21".
    /// </summary>
    static string[] Cards(Form form){return All(Find<TableLayoutPanel>(form)).OfType<Label>().Where(l=>l.Dock==DockStyle.Bottom).Select(l=>l.Text).ToArray();}
    /// <summary>
    /// Mono raises CellDoubleClick only over a cell and from the pointer's real position, so the event is raised here as
    /// Windows Forms raises it, with RowIndex -1 for the header.
    /// </summary>
    static void DoubleClick(DataGridView grid,int row){var events=(System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component).GetProperty("Events",BindingFlags.NonPublic|BindingFlags.Instance).GetValue(grid);((DataGridViewCellEventHandler)events[typeof(DataGridView).GetField("CellDoubleClickEvent",BindingFlags.NonPublic|BindingFlags.Static).GetValue(null)])(grid,new DataGridViewCellEventArgs(0,row));}
    /// <summary>
    /// Modal dialogs and message boxes block start, so timers work them: each step waits for the open form with its title,
    /// on a timer of its own because a timer does not tick while its handler runs. The watchdog closes what is still open
    /// after fifteen seconds, so a broken job fails instead of hanging.
    /// </summary>
    static void Drive(Action start,params (string title,Action<Form> act)[] steps){
        // The snapshot lets the watchdog close only forms opened during this call, not the form
        // under test.
        var before=Application.OpenForms.Cast<Form>().ToList();Exception error=null;int done=0;
        // Closing newest first shuts a message box before the dialog beneath it. Only the first
        // error is kept.
        var watchdog=new Timer{Interval=15000};watchdog.Tick+=delegate{foreach(var f in Application.OpenForms.Cast<Form>().Except(before).Reverse().ToList()){error=error??new Exception("still open: "+f.Text);f.Close();}};
        var timers=steps.Select(s=>new Timer{Interval=100}).ToList();
        // The next timer is armed before act runs because act usually clicks a button that opens
        // another modal, and the click does not return until that modal closes. done counts the
        // steps whose form actually appeared.
        for(int i=0;i<steps.Length;i++){int n=i;timers[n].Tick+=delegate{var f=Application.OpenForms.Cast<Form>().LastOrDefault(x=>x.Text==steps[n].title);if(f==null)return;timers[n].Stop();done++;if(n+1<steps.Length)timers[n+1].Start();try{steps[n].act(f);}catch(Exception e){error=error??e;}};}
        // start blocks until every modal it opened has closed; only then are the timers disposed.
        watchdog.Start();if(steps.Length>0)timers[0].Start();start();watchdog.Dispose();timers.ForEach(t=>t.Dispose());
        // Without this count, a dialog that never appeared would let the test pass silently.
        if(error!=null)throw error;Assert.Equal(steps.Length,done);
    }
    /// <summary>
    /// Assumes the first two TextBoxes are name and customer, and that the dialog has exactly one
    /// ComboBox and one NumericUpDown.
    /// </summary>
    static void Fill(Form dialog,string name,string customer,string status,long amount){var boxes=dialog.Controls.OfType<TextBox>().ToArray();boxes[0].Text=name;boxes[1].Text=customer;dialog.Controls.OfType<ComboBox>().Single().SelectedItem=status;dialog.Controls.OfType<NumericUpDown>().Single().Value=amount;}

    /// <summary>
    /// A missing file starts with three sample rows; the amount card uses N0, so the expected text
    /// follows the current culture.
    /// </summary>
    [Fact] public void StartOnMissingFileShowsTheSamples(){
        using(var form=new OrderDesk(new OrderStore(NewPath()))){
            Assert.Equal(new[]{"طراحی سایت معرفی خدمات","دستیار پاسخ به مشتری","پنل پیگیری سفارش"},Names(form));
            Assert.Equal(new[]{"3","1",54500000L.ToString("N0")},Cards(form));
        }
    }
    [Fact] public void StartOnExistingFileShowsItsRowsAndLeavesABadOneAlone(){
        using(var form=new OrderDesk(new OrderStore(Seed(Row("a","Logo","Alpha","در حال اجرا",5),Row("b","Shop","Beta","تحویل شده",7))))){
            Assert.Equal(new[]{"Logo","Shop"},Names(form));Assert.Equal(new[]{"2","1","12"},Cards(form));
        }
        // The three bad files have an unknown status, a missing amount, and a DTD. For each one
        // Main shows a box, the test dismisses it with the box's only button, Main must return 1,
        // and the file must keep its exact bytes.
        foreach(var text in new[]{"<orders>"+Row("a","Logo","Alpha","unknown",5)+"</orders>","<orders><order id=\"a\"><name>Logo</name><customer>Alpha</customer><status>تحویل شده</status></order></orders>","<!DOCTYPE orders [<!ENTITY e \"x\">]><orders/>"}){
            var path=NewPath();File.WriteAllText(path,text);var bytes=File.ReadAllBytes(path);int code=-1;
            Drive(()=>code=OrderDesk.Main(new[]{"--data",path}),("brarario",box=>Find<Button>(box).PerformClick()));
            Assert.Equal(1,code);Assert.Equal(bytes,File.ReadAllBytes(path));
        }
    }
    [Fact] public void SearchAndStatusNarrowTheGrid(){
        using(var form=Open(Seed(Row("a","Logo Alpha","Zed","در حال اجرا",5),Row("b","Shop","alpha co","بررسی نیاز",7),Row("c","Panel","Beta","در حال اجرا",9)))){
            // Search ignores case and also matches the customer: "ALPHA" finds the name "Logo
            // Alpha" and the customer "alpha co".
            var status=Find<ComboBox>(form);Find<TextBox>(form).Text="ALPHA";Assert.Equal(new[]{"Logo Alpha","Shop"},Names(form));
            status.SelectedItem="در حال اجرا";Assert.Equal(new[]{"Logo Alpha"},Names(form));
            status.SelectedItem="همه";Assert.Equal(new[]{"Logo Alpha","Shop"},Names(form));Assert.Equal(new[]{"3","2","21"},Cards(form));
            // The orders button must move focus to the search box.
            Find<Button>(form,"سفارش ها").PerformClick();Assert.True(Find<TextBox>(form).Focused);
        }
    }
    [Fact] public void NewOrderIsAddedAndAnEmptyNameIsRefused(){
        // savedEarly starts true so the assert fails if the step that sets it never ran.
        var path=NewPath();bool savedEarly=true;
        using(var form=Open(path)){
            // First a blank name is refused and its message box dismissed. The dialog is then
            // still found by title, the file must not exist yet, and the padded name is saved
            // trimmed to "New one".
            Drive(()=>Find<Button>(form,"+ سفارش تازه").PerformClick(),
                (Dialog,d=>{Fill(d," ","Cust","تحویل شده",3);Find<Button>(d,"ذخیره سفارش نمایشی").PerformClick();}),
                ("بررسی اطلاعات",box=>Find<Button>(box).PerformClick()),
                (Dialog,d=>{savedEarly=File.Exists(path);Fill(d,"  New one ","Cust","آماده تحویل",777);Find<Button>(d,"ذخیره سفارش نمایشی").PerformClick();}));
            Assert.False(savedEarly);Assert.Equal("New one",Names(form).Last());
        }
        var row=XDocument.Load(path).Root.Elements("order").Last();
        // New ids are 32 lowercase hex characters. Child elements are written in the order name,
        // customer, status, amount.
        Assert.Matches("^[0-9a-f]{32}$",(string)row.Attribute("id"));Assert.Equal("New one|Cust|آماده تحویل|777",string.Join("|",row.Elements().Select(x=>x.Value)));
    }
    [Fact] public void DoubleClickEditsTheOrderInPlace(){
        var path=Seed(Row("a","Logo","Alpha","در حال اجرا",5),Row("b","Shop","Beta","تحویل شده",7));string shown=null;
        using(var form=Open(path)){
            // RowIndex -1 is the header, which must open no dialog. If one opened, it would stay
            // open until the watchdog closed it and failed the test.
            var grid=Find<DataGridView>(form);Drive(()=>DoubleClick(grid,-1));
            Drive(()=>DoubleClick(grid,1),(Dialog,d=>{shown=d.Controls.OfType<TextBox>().First().Text;d.Controls.OfType<NumericUpDown>().Single().Value=9999;Find<Button>(d,"ذخیره سفارش نمایشی").PerformClick();}));
            // The grid shows the edited amount with N0 grouping in the fourth column.
            Assert.Equal("Shop",shown);Assert.Equal(9999L.ToString("N0"),grid.Rows[1].Cells[3].Value);
        }
        // Only order b changes, and the rows keep their file order.
        Assert.Equal(new[]{"a:5","b:9999"},XDocument.Load(path).Root.Elements("order").Select(x=>(string)x.Attribute("id")+":"+(string)x.Element("amount")));
    }
    [Fact] public void ExportWritesTheShownRowsAsCsv(){
        var csv=Path.Combine(Path.GetDirectoryName(NewPath()),"out.csv");
        // Search "a" keeps the first two rows through their Latin a or A, while "Other"/"Ben"
        // drops out, so the export covers only those two.
        using(var form=Open(Seed(Row("a","=SUM(A1)","Say \"hi\"","در حال اجرا",1234567),Row("b"," -x","@Ana","تحویل شده",0),Row("c","Other","Ben","تحویل شده",1)))){
            Find<TextBox>(form).Text="a";
            // The file-name box of the save dialog is found by its suggested default name.
            Drive(()=>Find<Button>(form,"خروجی CSV").PerformClick(),("Save As",d=>{Find<ComboBox>(d,"dravanex-demo-orders.csv").Text=csv;Find<Button>(d,"Save").PerformClick();}));
        }
        // The file starts with the UTF-8 byte order mark.
        var bytes=File.ReadAllBytes(csv);Assert.Equal(new byte[]{0xEF,0xBB,0xBF},bytes.Take(3));
        // Each text cell is quoted with inner quotes doubled. Values starting with "=", "@" or "
        // -" get a leading apostrophe. Amounts are written raw, without grouping.
        Assert.Equal("موضوع,مشتری,وضعیت,مبلغ تومان\r\n\"'=SUM(A1)\",\"Say \"\"hi\"\"\",\"در حال اجرا\",1234567\r\n\"' -x\",\"'@Ana\",\"تحویل شده\",0\r\n",Encoding.UTF8.GetString(bytes,3,bytes.Length-3).Replace(Environment.NewLine,"\r\n"));
    }
    [Fact] public void SelfCheckSavesItsRowAndExitsZero(){
        // Self-check must store a row with id "self-check" and amount 456, then return 0.
        var path=NewPath();Assert.Equal(0,OrderDesk.Main(new[]{"--self-check","--data",path}));
        Assert.Equal("456",XDocument.Load(path).Root.Elements("order").Single(x=>(string)x.Attribute("id")=="self-check").Element("amount").Value);
    }
    [Fact] public void CaptureWritesAPngOfTheWindow(){
        var path=NewPath();var png=Path.Combine(Path.GetDirectoryName(path),"window.png");
        Assert.Equal(0,OrderDesk.Main(new[]{"--data",path,"--capture",png}));
        // The capture must be a PNG of exactly 1200×790 pixels.
        using(var img=Image.FromFile(png)){Assert.Equal(new Size(1200,790),img.Size);Assert.Equal(System.Drawing.Imaging.ImageFormat.Png.Guid,img.RawFormat.Guid);}
    }
    [Fact] public void ValidateKeepsItsBounds(){
        // A 120-character name padded with spaces passes, so the length limit applies after
        // trimming. Amounts from 0 to 1,000,000,000,000 inclusive pass.
        Func<Order> ok=()=>new Order{Id="a",Name=" "+new string('n',120)+" ",Customer=new string('c',120),Status="تحویل شده",Amount=0};
        OrderStore.Validate(ok());var top=ok();top.Amount=1000000000000;OrderStore.Validate(top);
        // Each change breaks exactly one rule: 121 characters, -1, one over the top amount, an
        // unknown status, or a blank id.
        foreach(Action<Order> bad in new Action<Order>[]{o=>o.Name=new string('n',121),o=>o.Customer=new string('c',121),o=>o.Amount=-1,o=>o.Amount=1000000000001,o=>o.Status="x",o=>o.Id=" "}){
            var o=ok();bad(o);Assert.Throws<ArgumentException>(()=>OrderStore.Validate(o));
        }
    }
    [Fact] public void FailedSaveLeavesRowsAndFileAsTheyWere(){
        var path=Seed(Row("a","Logo","Alpha","در حال اجرا",5));var bytes=File.ReadAllBytes(path);var store=new OrderStore(path);var rows=store.Rows;
        var change=store.Rows[0].Copy();change.Amount=-1;Assert.Throws<ArgumentException>(()=>store.Save(change));
        // A directory at the temporary path makes the write fail. Afterwards the store must still
        // hold the same list instance and amount 5, and the file must be untouched.
        Directory.CreateDirectory(path+".tmp");change.Amount=6;Assert.ThrowsAny<Exception>(()=>store.Save(change));
        Assert.Same(rows,store.Rows);Assert.Equal(5,store.Rows[0].Amount);Assert.Equal(bytes,File.ReadAllBytes(path));
    }
}
