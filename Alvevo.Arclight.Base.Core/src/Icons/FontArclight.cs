namespace Alvevo.Arclight.Base.Core.Icons
{
    /// <summary>
    /// The class is static, so it can't be instantiated or inherited, and members are read as
    /// FontArclight.Name. Because the members are const, the C# compiler copies each value into
    /// every assembly that uses it. A changed code point therefore reaches a dependent assembly
    /// only after that assembly is rebuilt. Renaming a member also breaks every caller at compile
    /// time.
    /// </summary>
    public static class FontArclight
    {
        public const string Activityhistory = "\uE800";
        public const string Adddocument = "\uE801";
        public const string Bankinslip = "\uE802";
        public const string Barcode = "\uE803";
        public const string Bpoint = "\uE804";
        public const string Businessreport = "\uE805";
        public const string Cash = "\uE806";
        public const string Change = "\uE807";
        public const string Fromsupplierorignal = "\uE808";
        public const string Galleryvieworignal = "\uE809";
        public const string Inventory = "\uE80A";
        public const string Listview = "\uE80B";
        public const string Localshipping = "\uE80C";
        public const string Logout = "\uE80D";
        public const string Owncatalog = "\uE80E";
        public const string Paymentlinkoulined = "\uE80F";
        public const string Pdf = "\uE810";
        public const string Return = "\uE811";
        public const string Reward = "\uE812";
        public const string Scanner = "\uE813";
        public const string Shoppingcartfull = "\uE814";
        public const string Signalcellularaverage = "\uE815";
        public const string Signalcellularpoor = "\uE816";
        public const string Signature = "\uE817";
        public const string Stockcount = "\uE818";
        public const string Stockin = "\uE819";
        public const string Stockissue = "\uE81A";
        public const string Stockout = "\uE81B";
        public const string Stockretake = "\uE81C";
        public const string Termsandconditions = "\uE81D";
        public const string Tocustomer = "\uE81E";
        public const string Tolocation = "\uE81F";
        public const string Tosupplier = "\uE820";
        public const string Changelocation = "\uE821";
        public const string Checkedusermale = "\uE822";
        public const string Cheque = "\uE823";
        public const string Cloudsync = "\uE824";
        public const string Compactview = "\uE825";
        public const string Detailview = "\uE826";
        public const string Discount = "\uE827";
        public const string Draft = "\uE828";
        public const string Edit = "\uE829";
        public const string Emptyshoppingcart = "\uE82A";
        public const string Exportpdf = "\uE82B";
        public const string Freeshipping = "\uE82C";
        public const string Fromcustomer = "\uE82D";
        public const string Fromlocation = "\uE82E";
        public const string Qrcode = "\uE82F";
        public const string Radiobuttonchecked = "\uE830";
        public const string Radiobuttonunchecked = "\uE831";
        public const string Ratereview = "\uE832";
        public const string Refresh = "\uE833";
        public const string Remove = "\uE834";
        public const string Reportproblem = "\uE835";
        public const string Search = "\uE836";
        public const string Settings = "\uE837";
        public const string Share = "\uE838";
        public const string Signalcellular4bar = "\uE839";
        public const string Shoppingcart = "\uE83A";
        public const string Signalcellularconnectednointernet = "\uE83B";
        public const string Starblack = "\uE83C";
        public const string Starhalf = "\uE83D";
        public const string Staroutline = "\uE83E";
        public const string Storefront = "\uE83F";
        public const string Swapvertical = "\uE840";
        public const string Tablechart = "\uE841";
        public const string Toggleoff = "\uE842";
        public const string Toggleon = "\uE843";
        public const string Unfoldmore = "\uE844";
        public const string Verified = "\uE845";
        public const string Visibility = "\uE846";
        public const string Visibilityoff = "\uE847";
        public const string Wheretovote = "\uE848";
        public const string Accountbalancewallet = "\uE849";
        public const string Accountcircle = "\uE84A";
        public const string Add = "\uE84B";
        public const string Addbox = "\uE84C";
        public const string Addcircle = "\uE84D";
        public const string Addshoppingcart = "\uE84E";
        public const string Announcement = "\uE84F";
        public const string Arrowdropdown = "\uE850";
        public const string Arrowdropup = "\uE851";
        public const string Arrowrightalt = "\uE852";
        public const string Attachfile = "\uE853";
        public const string Attachmoney = "\uE854";
        public const string Broom = "\uE855";
        public const string Cached = "\uE856";
        public const string Cancelcircle = "\uE857";
        public const string Check = "\uE858";
        public const string Checkboxblank = "\uE859";
        public const string Checkcircle = "\uE85A";
        public const string Chevronleft = "\uE85B";
        public const string Chevronright = "\uE85C";
        public const string Close = "\uE85D";
        public const string Clouddownload = "\uE85E";
        public const string Cloudupload = "\uE85F";
        public const string Contentcopy = "\uE860";
        public const string Creditcard = "\uE861";
        public const string Daterange = "\uE862";
        public const string Deleteforever = "\uE863";
        public const string Description = "\uE864";
        public const string Directions = "\uE865";
        public const string Error = "\uE866";
        public const string Eventbusy = "\uE867";
        public const string Expandless = "\uE868";
        public const string Expandmore = "\uE869";
        public const string Factcheck = "\uE86A";
        public const string Filteralt = "\uE86B";
        public const string Flashoff = "\uE86C";
        public const string Flashon = "\uE86D";
        public const string Getapp = "\uE86E";
        public const string Helpcircle = "\uE86F";
        public const string History = "\uE870";
        public const string Insertphoto = "\uE871";
        public const string Insights = "\uE872";
        public const string Keyboardbackspace = "\uE873";
        public const string Language = "\uE874";
        public const string Localphone = "\uE875";
        public const string Localshipping1 = "\uE876";
        public const string Mail = "\uE877";
        public const string Menu = "\uE878";
        public const string Menuopen = "\uE879";
        public const string Morevertical = "\uE87A";
        public const string Notifications = "\uE87B";
        public const string Pageview = "\uE87C";
        public const string Payments = "\uE87D";
        public const string Peoplealt = "\uE87E";
        public const string Photocamera = "\uE87F";
        public const string Photolibary = "\uE880";
        public const string Place = "\uE881";
        public const string Policy = "\uE882";
        public const string Print = "\uE883";
        public const string Schedule = "\uE884";
        public const string Info = "\uE885";
        public const string Directionscar = "\uE886";
        public const string Receiptlong = "\uE887";
        public const string Networkcheck = "\uE888";
        public const string Folderopen = "\uE889";
        public const string Help = "\uE88A";
        public const string Discountvoucher = "\uE88B";
        public const string Peoplealt1 = "\uE88C";
        public const string Settings1 = "\uE88E";
        public const string Receiptlong1 = "\uE890";
        public const string Chevronrightcircle = "\uE891";
        public const string Expandlesscircle = "\uE892";
        public const string Expandmorecircle = "\uE893";
        public const string Logomangocredit = "\uE894";
        public const string Place1 = "\uE895";
        public const string Pricehistory = "\uE896";
        public const string MyLocation = "\uE897";
        public const string Addnewcustomer = "\uE898";
        public const string Selfpickup = "\uE899";
        public const string Changestocklocation = "\uE89A";
        public const string Densitycomfortable = "\uE89B";
        public const string Businesscenter = "\uE89C";
        public const string Cancelcircle1 = "\uE89D";
        public const string Dashboard = "\uE89E";
        public const string Map = "\uE89F";
        public const string Packing = "\uE8A0";
        public const string Pending = "\uE8A1";
        public const string Removecircle = "\uE8A2";
        public const string Route = "\uE8A3";
        public const string DateSeparator = "\uE8A4";
        public const string Sidelessexpand = "\uE8A5";
        public const string Sidemoreexpand = "\uE8A6";
        public const string Volume = "\uE8A7";
        public const string Weight = "\uE8A8";
        public const string Densitycompact = "\uE8A9";
        public const string Densitydefault = "\uE8AA";
        public const string MultiEdit = "\uE8AB";
        public const string Arrowright = "\uE8AC";
        public const string Contentpaste = "\uE8AD";
        public const string Discountabsolutevalue = "\uE8AE";
        public const string Discountpercentage = "\uE8AF";
        public const string Dragindicator = "\uE8B0";
        public const string Ewallet = "\uE8B1";
        public const string Fullscreen = "\uE8B2";
        public const string Engagement = "\uE8B3";
        public const string Groups = "\uE8B4";
        public const string Indeterminatecheckbox = "\uE8B5";
        public const string Groupproduct = "\uE8B6";
        public const string M3 = "\uE8B7";
        public const string Morehorizontal = "\uE8B8";
        public const string Inteligence = "\uE8B9";
        public const string Overridecomplexmode = "\uE8BA";
        public const string Overridepercentage = "\uE8BB";
        public const string Overrideabsolutevalue = "\uE8BC";
        public const string Pin = "\uE8BD";
        public const string Preview = "\uE8BE";
        public const string Person = "\uE8BF";
        public const string Sellectall = "\uE8C0";
        public const string Tradeagreement = "\uE8C1";
        public const string Replace = "\uE8C2";
        public const string Volumepricing = "\uE8C3";
        public const string Warehouse = "\uE8C4";
        public const string Unfoldless = "\uE8C5";
        public const string Workflow = "\uE8C6";
        public const string End = "\uE8C7";
        public const string First = "\uE8C8";
        public const string Documentlistview = "\uE8C9";
        public const string Livehelp = "\uE8CA";
        public const string Inventorycompleted = "\uE8CB";
        public const string Inventorypending = "\uE8CC";
        public const string Salesman = "\uE8CD";
        public const string Shippingcompleted = "\uE8CE";
        public const string Shippingerror = "\uE8CF";
        public const string Accountcirclefilled = "\uE8D0";
        public const string Campaign = "\uE8D1";
        public const string Columnlist = "\uE8D2";
        public const string Documentview = "\uE8D3";
        public const string Microsoftexcel = "\uE8D4";
        public const string Schedule2 = "\uE8D5";
        public const string Infinity = "\uE8D6";
        public const string Inventoryview = "\uE8D7";
        public const string Launch = "\uE8D8";
        public const string Move = "\uE8D9";
        public const string Paymentedit = "\uE8DA";
        public const string Paymentlock = "\uE8DB";
        public const string Smartphone = "\uE8DC";
        public const string Sms = "\uE8DD";
        public const string Verifiedbadge = "\uE8DE";
        public const string Tips = "\uE8DF";
        public const string Link = "\uE8E0";
        public const string Filledcheckcircle = "\uE8E1";
        public const string Home = "\uE8E2";
        public const string Arrayview = "\uE8E3";
        public const string Arrowleft = "\uE8E4";
        public const string Cursorclick = "\uE8E5";
        public const string Drivefilemove = "\uE8E6";
        public const string Favorite = "\uE8E7";
        public const string Formataligncenter = "\uE8E8";
        public const string Formatalignleft = "\uE8E9";
        public const string Formatalignright = "\uE8EA";
        public const string Formatbold = "\uE8EB";
        public const string Formatindentdecrease = "\uE8EC";
        public const string Formatindentincrease = "\uE8ED";
        public const string Formatitalic = "\uE8EE";
        public const string Formatlistbulleted = "\uE8EF";
        public const string Formatlistnumbered = "\uE8F0";
        public const string Formatstrikethrough = "\uE8F1";
        public const string Formatunderlined = "\uE8F2";
        public const string Laptop = "\uE8F3";
        public const string Horizontal = "\uE8F5";
        public const string MergeType = "\uE8F6";
        public const string Playcirclefilled = "\uE8F7";
        public const string Upgrade = "\uE8F8";
        public const string Favoritefilled = "\uE8F9";
        public const string Status = "\uE8FA";
        public const string Approval = "\uE8FB";
        public const string Checkin = "\uE8FC";
        public const string Checkout = "\uE8FD";
        public const string Stockrequest = "\uE8FE";
        public const string Takenote = "\uE8FF";
        public const string Warning = "\uE900";
        public const string Dropoff = "\uE901";
        public const string Salesreturn = "\uE902";
        public const string Countorder = "\uE903";
        public const string Vanstockin = "\uE904";
        public const string Vanstockout = "\uE905";
        public const string Vanstockrequest = "\uE906";
        public const string Vansalesreturn = "\uE907";
        public const string Vansalesreport = "\uE908";
        public const string Reportfowardstock = "\uE909";
        public const string Leaderboard_black_24dp = "\uE90A";
        public const string Moveto = "\uE90B";
        public const string Timer = "\uE90C";
        public const string Tableview = "\uE90D";
        public const string TrendingUp = "\uE896";
        public const string Arrowdownward = "\uE90E";
        public const string Arrowupward = "\uE90F";
        public const string Chatmark = "\uE910";
        public const string ConventDocument = "\uE911";
        public const string Day = "\uE912";
        public const string Event = "\uE913";
        public const string GasStation = "\uE914";
        public const string IconmonstrBuilding = "\uE915";
        public const string InvoiceDocument = "\uE916";
        public const string Night = "\uE917";
        public const string Notificationmark = "\uE918";
        public const string Paid = "\uE919";
        public const string Personmark = "\uE91A";
        public const string Playpause = "\uE91B";
        public const string SalesOrderDocument = "\uE91C";
        public const string Supervisoraccount = "\uE91D";
        public const string Turnright = "\uE91E";
        public const string Creditnotedocument = "\uE91F";
        public const string ArrowDown = "\uE920";
        public const string Backspace = "\uE921";
        public const string Diagnostics = "\uE922";
        public const string HorizontalView = "\uE923";
        public const string PaymentTerminal = "\uE924";
        public const string Pos = "\uE925";
        public const string Send = "\uE926";
        public const string ArrowUp = "\uE927";
        public const string Swap = "\uE928";
        public const string TopLessExpand = "\uE929";
        public const string TopMoreExpand = "\uE92A";
        public const string VerticalView = "\uE92B";
        public const string GridListViewOriginal = "\uE92C";
        public const string CustomField = "\uE92D";
        public const string JourneyPlan = "\uE92E";
        public const string NewLabel = "\uE92F";
        public const string TextArea = "\uE930";
        public const string CompactView1 = "\uE931";
        public const string Play = "\uE932";
        public const string MessageAlert = "\uE933";
        public const string CheckEdited = "\uE934";
        public const string TrendingDown = "\uE935";
        public const string TrendingNeutral = "\uE936";
        public const string MinimumStock = "\uE937";
        public const string Pricecheck = "\uE938";
        public const string Shelves = "\uE939";
        public const string Lending = "\uE93A";
        public const string Chainstore = "\uE93B";
        public const string Chevronleftcircle = "\uE93C";
        public const string Channel = "\uE93D";
        public const string Code = "\uE93E";
        public const string Earningpotins = "\uE93F";
        public const string FileEdit = "\uE940";
        public const string Formatalignjustify = "\uE941";
        public const string Formatcolorhighlight = "\uE942";
        public const string Formatcolortext = "\uE943";
        public const string Formatlistcheck = "\uE944";
        public const string Formatquoteclose = "\uE945";
        public const string Formatsignaturetext = "\uE946";
        public const string Image = "\uE947";
        public const string Manufacture = "\uE948";
        public const string Member = "\uE949";
        public const string Phonemark = "\uE94A";
        public const string Premium = "\uE94B";
        public const string Premiummember = "\uE94C";
        public const string Questionlist = "\uE94D";
        public const string Recurringcalendar = "\uE94E";
        public const string Shareofshelf = "\uE94F";
        public const string Referral = "\uE950";
        public const string Verified1 = "\uE951";
        public const string Video = "\uE952";
        public const string Ageingreport = "\uE953";
        public const string Birthday = "\uE954";
        public const string Cashondelivery = "\uE955";
        public const string Apps = "\uE956";
        public const string Mangocredit = "\uE957";
        public const string Tasktransaction = "\uE958";
        public const string Classification = "\uE95A";
        public const string Nodata = "\uE95B";
        public const string Routeplanning = "\uE95C";
        public const string Tab = "\uE95D";
    }
}
