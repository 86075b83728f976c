/*
 * Keeps a list of orders in an XML file and shows it in a right-to-left Windows Forms window with
 * summary cards, a filtered grid, an edit dialog and CSV export. OrderStore loads the file, or
 * seeds three sample rows when the file is absent, and validates every row. OrderDesk reads from
 * the store for display and writes only through OrderStore.Save. Save rewrites the whole file and
 * only then swaps in the new list, so the grid and the cards always match what was last written.
 * Main picks the data path, then runs a headless self-check, or runs the window and can capture a
 * screenshot of it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

public class Order {
    public string Id, Name, Customer, Status;
    public long Amount;
    /// <summary>
    /// A shallow copy is enough here because every field is a string or a long.
    /// </summary>
    public Order Copy() { return (Order)MemberwiseClone(); }
}

public class OrderStore {
    public readonly string Path;
    public List<Order> Rows;
    public static readonly string[] Statuses = { "بررسی نیاز", "در حال اجرا", "آماده تحویل", "تحویل شده" };
    public OrderStore(string path){
        Path=path;
        if(File.Exists(path)){
            XDocument d;
            // With DTD processing prohibited and no resolver, a file that contains a DTD makes the
            // load throw instead of being expanded.
            using (var r = XmlReader.Create(path, new XmlReaderSettings{DtdProcessing=DtdProcessing.Prohibit, XmlResolver=null})) d = XDocument.Load(r);
            // A missing amount element makes the explicit long cast throw, and a missing text
            // element yields null, which Validate then rejects.
            Rows = d.Root.Elements("order").Select(x=>new Order{Id=(string)x.Attribute("id"),Name=(string)x.Element("name"),Customer=(string)x.Element("customer"),Status=(string)x.Element("status"),Amount=(long)x.Element("amount")}).ToList();
            // One bad row throws out of the constructor, so nothing is loaded; Main catches this,
            // shows a message and leaves the file untouched.
            foreach(var r in Rows)Validate(r);
            return;
        }
        Rows = new List<Order>{new Order{Id="demo-1",Name="طراحی سایت معرفی خدمات",Customer="مشتری نمونه آبان",Status="در حال اجرا",Amount=18000000},new Order{Id="demo-2",Name="دستیار پاسخ به مشتری",Customer="مشتری نمونه سرو",Status="بررسی نیاز",Amount=12500000},new Order{Id="demo-3",Name="پنل پیگیری سفارش",Customer="مشتری نمونه چید",Status="تحویل شده",Amount=24000000}};
    }
    public static void Validate(Order row){
        // Name and customer are checked after trimming, for example 125 characters with 5
        // surrounding spaces pass. Amount must lie in 0..1,000,000,000,000 inclusive, matching the
        // dialog's NumericUpDown maximum.
        if(string.IsNullOrWhiteSpace(row.Id)||string.IsNullOrWhiteSpace(row.Name)||row.Name.Trim().Length>120||string.IsNullOrWhiteSpace(row.Customer)||row.Customer.Trim().Length>120||!Statuses.Contains(row.Status)||row.Amount<0||row.Amount>1000000000000) throw new ArgumentException("موضوع، نام ساختگی، وضعیت و مبلغ صحیح را بررسی کنید.");
    }
    public void Save(Order row){
        Validate(row);
        // Changes are made on copies, so a failed write leaves Rows as it was. Copying the
        // caller's row means later changes to it, as the self-check makes, cannot reach the store.
        var next = Rows.Select(x=>x.Copy()).ToList(); int i = next.FindIndex(x=>x.Id==row.Id);
        if(i<0) next.Add(row.Copy()); else next[i]=row.Copy();
        var d=new XDocument(new XElement("orders",next.Select(x=>new XElement("order",new XAttribute("id",x.Id),new XElement("name",x.Name),new XElement("customer",x.Customer),new XElement("status",x.Status),new XElement("amount",x.Amount)))));
        // The directory is created first so the first save into a fresh application-data folder
        // works. The document is written to a side file before it replaces the real one.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))); d.Save(Path+".tmp");
        // File.Replace with no backup swaps the side file over the existing one, while Move
        // handles the first save. Rows is assigned last, only after the file write has succeeded.
        if(File.Exists(Path)) File.Replace(Path+".tmp",Path,null); else File.Move(Path+".tmp",Path); Rows=next;
    }
    /// <summary>
    /// Matching is a case-insensitive substring test over name plus customer, so empty text matches
    /// every row. The combo box's first item turns off the status filter.
    /// </summary>
    public IEnumerable<Order> Search(string text,string status){return Rows.Where(x=>(x.Name+" "+x.Customer).IndexOf(text,StringComparison.CurrentCultureIgnoreCase)>=0&&(status=="همه"||x.Status==status));}
}

public class OrderDesk:Form{
    /// <summary>
    /// The three number labels show the total order count, the in-progress count and the sum of
    /// amounts.
    /// </summary>
    readonly OrderStore store; readonly DataGridView grid=new DataGridView(); readonly TextBox search=new TextBox(); readonly ComboBox status=new ComboBox(); readonly Label[] numbers={new Label(),new Label(),new Label()};
    readonly Color navy=Color.FromArgb(25,44,80),blue=Color.FromArgb(36,62,156),paper=Color.FromArgb(243,246,251);
    public OrderDesk(OrderStore source){
        store=source;Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath);Text="NorviZa | نمونه نرم افزار ویندوز";Size=new Size(1200,790);MinimumSize=new Size(950,650);StartPosition=FormStartPosition.CenterScreen;Font=new Font("Segoe UI",10);BackColor=paper;RightToLeft=RightToLeft.Yes;RightToLeftLayout=true;
        var side=new Panel{Dock=DockStyle.Right,Width=220,BackColor=navy};Controls.Add(side);side.Controls.Add(TextLabel("DRAVANEX",new Rectangle(20,35,180,50),26,Color.White,true));side.Controls.Add(TextLabel("میز سفارش",new Rectangle(20,95,180,35),16,Color.FromArgb(209,221,247),true));side.Controls.Add(TextLabel("نمونه نرم افزار ویندوز",new Rectangle(20,135,180,30),10,Color.LightSteelBlue,false));
        side.Controls.Add(Button("سفارش ها",new Rectangle(15,220,190,52),delegate{search.Focus();}));side.Controls.Add(Button("+ سفارش تازه",new Rectangle(15,287,190,52),delegate{Edit(null);}));side.Controls.Add(Button("خروجی CSV",new Rectangle(15,354,190,52),delegate{Export();}));
        // The side panel is added first, and the main panel is brought to the front so its Fill
        // dock takes only the space left beside the side panel.
        var main=new Panel{Dock=DockStyle.Fill,Padding=new Padding(30),BackColor=paper};Controls.Add(main);main.BringToFront();
        var header=new Panel{Dock=DockStyle.Top,Height=95};header.Controls.Add(TextLabel("نمای کلی سفارش ها",new Rectangle(0,0,850,42),24,navy,true));header.Controls.Add(TextLabel("داده های ساختگی · ذخیره محلی · بدون اتصال به اینترنت",new Rectangle(0,50,850,28),11,Color.SlateGray,false));
        var cards=new TableLayoutPanel{Dock=DockStyle.Top,Height=124,ColumnCount=3};for(int i=0;i<3;i++){cards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,33.33f));var card=new Panel{Dock=DockStyle.Fill,BackColor=Color.White,Margin=new Padding(5),Padding=new Padding(14)};var caption=TextLabel(new[]{"سفارش ها","در حال اجرا","ارزش نمایشی، تومان"}[i],new Rectangle(10,12,240,28),10,Color.SlateGray,false);caption.Dock=DockStyle.Top;card.Controls.Add(caption);numbers[i].Dock=DockStyle.Bottom;numbers[i].Height=55;numbers[i].TextAlign=ContentAlignment.MiddleRight;numbers[i].Font=new Font("Segoe UI",24,FontStyle.Bold);numbers[i].ForeColor=blue;card.Controls.Add(numbers[i]);cards.Controls.Add(card,i,0);}
        var tools=new FlowLayoutPanel{Dock=DockStyle.Top,Height=80,Padding=new Padding(0,20,0,10),FlowDirection=FlowDirection.RightToLeft};tools.Controls.Add(new Label{Text="جستجو",Width=55,Padding=new Padding(0,5,0,0)});search.Width=280;search.TextChanged+=delegate{RefreshRows();};tools.Controls.Add(search);status.Width=170;status.DropDownStyle=ComboBoxStyle.DropDownList;status.Items.Add("همه");status.Items.AddRange(OrderStore.Statuses);status.SelectedIndex=0;status.SelectedIndexChanged+=delegate{RefreshRows();};tools.Controls.Add(status);
        // Each row's Tag holds the store's Order. A double-click on the header reports RowIndex -1
        // and is ignored.
        grid.Dock=DockStyle.Fill;grid.BackgroundColor=Color.White;grid.BorderStyle=BorderStyle.None;grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;grid.AllowUserToAddRows=false;grid.AllowUserToDeleteRows=false;grid.ReadOnly=true;grid.RowHeadersVisible=false;grid.MultiSelect=false;grid.SelectionMode=DataGridViewSelectionMode.FullRowSelect;grid.EnableHeadersVisualStyles=false;grid.ColumnHeadersDefaultCellStyle.BackColor=Color.FromArgb(230,236,247);grid.ColumnHeadersDefaultCellStyle.ForeColor=navy;grid.ColumnHeadersDefaultCellStyle.Font=new Font("Segoe UI",10,FontStyle.Bold);grid.ColumnHeadersHeight=52;grid.RowTemplate.Height=58;grid.GridColor=paper;grid.DefaultCellStyle.SelectionBackColor=Color.FromArgb(221,232,255);grid.DefaultCellStyle.SelectionForeColor=navy;grid.DefaultCellStyle.Padding=new Padding(12);foreach(var c in new[]{"موضوع سفارش","مشتری","وضعیت","مبلغ، تومان"})grid.Columns.Add(c,c);grid.Columns[0].FillWeight=150;grid.CellDoubleClick+=delegate(object sender,DataGridViewCellEventArgs e){if(e.RowIndex>=0)Edit((Order)grid.Rows[e.RowIndex].Tag);};
        var note=new Label{Dock=DockStyle.Bottom,Height=48,Text="برای ویرایش، روی سفارش دوبار کلیک کنید. اطلاعات واقعی مشتری وارد نکنید.",TextAlign=ContentAlignment.MiddleRight,ForeColor=Color.SlateGray};
        // The Fill grid is added first so that the bottom note and the top panels claim their
        // edges before it fills the rest. The header, added last, ends up at the very top.
        main.Controls.Add(grid);main.Controls.Add(note);main.Controls.Add(tools);main.Controls.Add(cards);main.Controls.Add(header);RefreshRows();
    }
    Label TextLabel(string text,Rectangle bounds,int size,Color color,bool bold){return new Label{Text=text,Bounds=bounds,Font=new Font("Segoe UI",size,bold?FontStyle.Bold:FontStyle.Regular),ForeColor=color,TextAlign=ContentAlignment.MiddleRight};}
    Button Button(string text,Rectangle bounds,EventHandler click){var b=new Button{Text=text,Bounds=bounds,BackColor=blue,ForeColor=Color.White,FlatStyle=FlatStyle.Flat,Cursor=Cursors.Hand};b.FlatAppearance.BorderSize=0;b.Click+=click;return b;}
    void RefreshRows(){grid.Rows.Clear();foreach(var o in store.Search(search.Text,status.Text)){int i=grid.Rows.Add(o.Name,o.Customer,o.Status,o.Amount.ToString("N0"));grid.Rows[i].Tag=o;}
        // The cards count all stored rows, ignoring the current search and status filters.
        numbers[0].Text=store.Rows.Count.ToString();numbers[1].Text=store.Rows.Count(x=>x.Status=="در حال اجرا").ToString();numbers[2].Text=store.Rows.Sum(x=>x.Amount).ToString("N0");grid.ClearSelection();}
    /// <summary>
    /// An existing order is edited as a copy, so cancelling or a failed save never changes the
    /// store. A new order gets a 32-hex-digit GUID id and the first status.
    /// </summary>
    void Edit(Order original){var row=original==null?new Order{Id=Guid.NewGuid().ToString("N"),Status=OrderStore.Statuses[0]}:original.Copy();using (var dialog=new Form{Text="جزئیات سفارش نمایشی",Size=new Size(540,560),StartPosition=FormStartPosition.CenterParent,Font=Font,BackColor=paper,RightToLeft=RightToLeft.Yes,RightToLeftLayout=true,FormBorderStyle=FormBorderStyle.FixedDialog,MaximizeBox=false,MinimizeBox=false}){var name=new TextBox{Text=row.Name,Bounds=new Rectangle(30,70,460,30),MaxLength=120};var customer=new TextBox{Text=row.Customer,Bounds=new Rectangle(30,160,460,30),MaxLength=120};var state=new ComboBox{Bounds=new Rectangle(30,250,460,35),DropDownStyle=ComboBoxStyle.DropDownList};state.Items.AddRange(OrderStore.Statuses);state.SelectedItem=row.Status;var amount=new NumericUpDown{Bounds=new Rectangle(30,340,460,35),Maximum=1000000000000,Minimum=0,ThousandsSeparator=true,Value=row.Amount};
        // Label tops are 30 plus 90 times the caption index (30, 120, 210, 300), each 40 pixels
        // above its input. After a failed save the message appears and the dialog stays open for
        // another try.
        for(int i=0;i<4;i++)dialog.Controls.Add(TextLabel(new[]{"موضوع سفارش","نام مشتری ساختگی","وضعیت","مبلغ صحیح به تومان"}[i],new Rectangle(30,30+i*90,460,30),11,navy,true));dialog.Controls.AddRange(new Control[]{name,customer,state,amount});dialog.Controls.Add(Button("ذخیره سفارش نمایشی",new Rectangle(30,420,460,50),delegate{row.Name=name.Text.Trim();row.Customer=customer.Text.Trim();row.Status=state.Text;row.Amount=(long)amount.Value;try{store.Save(row);RefreshRows();dialog.Close();}catch(Exception ex){MessageBox.Show(dialog,"ثبت انجام نشد. "+ex.Message,"بررسی اطلاعات");}}));dialog.ShowDialog(this);}}
    /// <summary>
    /// A first non-space character of =, +, - or @ gets a leading apostrophe, then quotes are
    /// doubled and the field is wrapped, so =A"1 becomes "'=A""1". An empty string has no first
    /// character and gets no prefix.
    /// </summary>
    static string Csv(string text){if("=+-@".Contains(text.TrimStart().FirstOrDefault()))text="'"+text;return "\""+text.Replace("\"","\"\"")+"\"";}
    /// <summary>
    /// Only the currently filtered rows are exported. The UTF-8 byte order mark lets readers detect
    /// the Persian text, and the amount uses invariant culture so it has no group separators.
    /// </summary>
    void Export(){using (var save=new SaveFileDialog{Filter="CSV|*.csv",FileName="dravanex-demo-orders.csv"})if(save.ShowDialog(this)==DialogResult.OK){try{using(var w=new StreamWriter(save.FileName,false,new UTF8Encoding(true))){w.WriteLine("موضوع,مشتری,وضعیت,مبلغ تومان");foreach(var o in store.Search(search.Text,status.Text))w.WriteLine(string.Join(",",Csv(o.Name),Csv(o.Customer),Csv(o.Status),o.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture)));}}catch(IOException){MessageBox.Show(this,"خروجی ذخیره نشد. مسیر فایل را بررسی کنید.");}}}
    [STAThread] public static int Main(string[] args){
        // The loop stops one short of the end, so a flag given as the last argument has no value
        // and is ignored.
        string data=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"DravanexDemo","orders.xml");string capture=null;for(int i=0;i<args.Length-1;i++){if(args[i]=="--data")data=args[i+1];if(args[i]=="--capture")capture=args[i+1];}
        if(args.Contains("--self-check")){
            // The exit code is 0 on success, 2 if an update did not persist on reload, 3 if a
            // negative amount was accepted, and 1 on any other exception. Without --data it writes
            // its row into the normal data file.
            try{var first=new OrderStore(data);var demo=new Order{Id="self-check",Name="سفارش آزمایشی",Customer="مشتری ساختگی",Status="بررسی نیاز",Amount=123};first.Save(demo);demo.Amount=456;first.Save(demo);if (new OrderStore(data).Search("آزمایشی","همه").Single().Amount!=456)return 2;demo.Amount=-1;try{first.Save(demo);return 3;}catch(ArgumentException){}return 0;}catch{return 1;}
        }
        Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);
        // This Windows Forms timer ticks on the UI thread once Application.Run is pumping
        // messages. It draws the form to a bitmap, saves it to the capture path and closes the
        // form, which ends Run.
        try{var form=new OrderDesk(new OrderStore(data));if(capture!=null){var timer=new Timer{Interval=1200};timer.Tick+=delegate{timer.Stop();using(var img=new Bitmap(form.Width,form.Height)){form.DrawToBitmap(img,new Rectangle(0,0,form.Width,form.Height));img.Save(capture);}form.Close();};timer.Start();}Application.Run(form);return 0;}
        catch(Exception){MessageBox.Show("داده نمونه قابل خواندن نیست یا امکان اجرای برنامه وجود ندارد. فایل داده را بدون حذف، بررسی کنید.","brarario");return 1;}
    }
}
