// The jobs of the site's pages, driven over HTTP as a browser does, against the README's start command.
public class PageTests : IClassFixture<Site>
{
    /// <summary>
    /// Numbers each campaign, so each shop name is distinct in the one database that all tests of
    /// the class share through the Site fixture. Rows from earlier tests stay, so the first call
    /// gives "Shop 1", the next "Shop 2", and so on.
    /// </summary>
    static int shops;

    // Creates a campaign through c_campaign.aspx and returns its shop name.
    static string CreateCampaign()
    {
        string shop = "Shop " + Interlocked.Increment(ref shops);
        var page = new Browser("c_campaign.aspx");
        // The branch list on the other pages shows the campaign's company, here the shop name, not
        // the "branch" field. Open and Value therefore look a branch up by the shop name.
        page.Post(new() { ["branch"] = shop + " branch", ["Print"] = "1", ["name"] = "Kitchen", ["ip"] = "127.0.0.1", ["company"] = shop, ["branchno"] = "7", ["user"] = "login", ["pwd"] = "secret" }, "submit");
        Assert.Contains("alert('Campaign Created Successfully')", page.Html);
        return shop;
    }

    /// <summary>
    /// The workbook is read from the test output directory, so each .xlsx sheet must be copied
    /// there. The name and bytes match the file parameter of Browser.Post.
    /// </summary>
    static (string, byte[]) Sheet(string name) => (name, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, name)));

    // Opens the page and picks the shop's branch.
    static Browser Open(string page, string shop)
    {
        var browser = new Browser(page);
        // Posting with the event target "branch" does what the list's change does in a browser.
        // Without it, the other lists would not be filled for that shop.
        browser.Post(new() { ["branch"] = browser.Value("branch", shop) }, eventTarget: "branch");
        return browser;
    }

    [Fact]
    public void Campaign_shop_is_listed_on_the_other_pages_and_a_printing_choice_is_needed()
    {
        string shop = CreateCampaign();
        foreach (var page in new[] { "c_area.aspx", "c_deal.aspx", "c_meal.aspx" })
            Assert.Contains(shop, new Browser(page).Options("branch"));

        var campaign = new Browser("c_campaign.aspx");
        // This post lacks the Print field that CreateCampaign sends. The page refuses it, and the
        // company "No choice" then shows in no branch list.
        campaign.Post(new() { ["branch"] = "No choice", ["company"] = "No choice" }, "submit");
        Assert.Contains("alert('Please enter Valid info !!')", campaign.Html);
        Assert.DoesNotContain("No choice", new Browser("c_area.aspx").Options("branch"));
    }

    [Fact]
    public void Area_branch_change_lists_the_cities_and_the_branch_zones()
    {
        string first = CreateCampaign(), second = CreateCampaign();
        var page = new Browser("c_area.aspx");
        Assert.Contains(first, page.Options("branch"));
        page.Post(new() { ["addc"] = "Lahore" }, "btncity");
        // After Lahore is added, switching to the second shop still lists it. That shop's zone
        // list is empty because no sheet was imported for it.
        page.Post(new() { ["branch"] = page.Value("branch", second) }, eventTarget: "branch");
        Assert.Contains("Lahore", page.Options("city"));
        Assert.Empty(page.Options("brarea"));
    }

    [Fact]
    public void Area_added_city_shows_in_the_city_list()
    {
        CreateCampaign();
        var page = new Browser("c_area.aspx");
        page.Post(new() { ["addc"] = "Karachi" }, "btncity");
        Assert.Contains("Karachi", page.Options("city"));
    }

    [Fact]
    public void Area_added_to_the_chosen_city_shows_in_the_areas_list()
    {
        CreateCampaign();
        var page = new Browser("c_area.aspx");
        page.Post(new() { ["addc"] = "Multan" }, "btncity");
        page.Post(new() { ["city"] = page.Value("city", "Multan") }, eventTarget: "city");
        page.Post(new() { ["adda"] = "Cantt" }, "btnarea");
        // The new city Multan has no other areas, so the list holds exactly the one just added.
        Assert.Equal(["Cantt"], page.Options("areas"));
    }

    [Fact]
    public void Meal_subcategory_and_item_of_the_branch_show_in_their_lists()
    {
        var page = Open("c_meal.aspx", CreateCampaign());
        // An empty subcategory adds nothing, so the list below holds only "Pizza".
        page.Post(new() { ["addc"] = "" }, "btnsubcat");
        page.Post(new() { ["addc"] = "Pizza" }, "btnsubcat");
        Assert.Equal(["Pizza"], page.Options("subcat"));
        page.Post(new() { ["adda"] = "Fajita", ["desc"] = "Chicken and peppers" }, "btnitem");
        Assert.Equal(["Fajita"], page.Options("item"));
    }

    [Fact]
    public void Area_import_shows_the_sheet_and_fills_the_branch_zones_and_the_cities()
    {
        string shop = CreateCampaign();
        var page = Open("c_area.aspx", shop);
        // A one-byte file with a .csv name is refused before any sheet is read.
        page.Post(new(), "Button1", file: ("zones.csv", [1]));
        Assert.Contains("alert('Wrong file selected !!')", page.Html);
        page.Post(new(), "Button1", file: Sheet("area.xlsx"));
        Assert.Contains("<td>Islamabad</td><td>G-9</td><td>South</td><td>400</td><td>60</td><td>45 min</td>", page.Html);
        // Opening the page again gives a fresh GET, so the lists show what the import stored, not
        // the import reply.
        page = Open("c_area.aspx", shop);
        Assert.Equal(["North", "South"], page.Options("brarea"));
        Assert.Contains("Islamabad", page.Options("city"));
    }

    [Fact]
    public void Area_linked_to_a_zone_leaves_the_areas_list()
    {
        string shop = CreateCampaign();
        Open("c_area.aspx", shop).Post(new(), "Button1", file: Sheet("area.xlsx"));
        var page = Open("c_area.aspx", shop);
        page.Post(new() { ["city"] = page.Value("city", "Islamabad") }, eventTarget: "city");
        page.Post(new() { ["adda"] = "H-8" }, "btnarea");
        // No area or zone is chosen, so the submit is refused and H-8 stays listed. The areas list
        // holds the city's areas that are not yet linked: the imported G-9 is already linked, so
        // H-8 stands alone.
        page.Post(new(), "submit");
        Assert.Contains("alert('Select a valid option from list boxes then press submit !!')", page.Html);
        Assert.Equal(["H-8"], page.Options("areas"));
        page.Post(new() { ["areas"] = page.Value("areas", "H-8"), ["brarea"] = page.Value("brarea", "North"), ["dmin"] = "300", ["dcharge"] = "40", ["dtime"] = "20 min" }, "submit");
        Assert.Empty(page.Options("areas"));
    }

    // Imports the sheet on the page for a new shop, then picks the sheet's category.
    static Browser Import(string page, string sheet, string category)
    {
        string shop = CreateCampaign();
        Open(page, shop).Post(new(), "Button1", file: Sheet(sheet));
        var browser = Open(page, shop);
        browser.Post(new() { ["cat"] = browser.Value("cat", category) }, eventTarget: "cat");
        return browser;
    }

    [Fact]
    public void Deal_import_lists_the_category_its_deals_and_their_options()
    {
        var page = Import("c_deal.aspx", "deal.xlsx", "Family Deals");
        Assert.Equal(["Deal One", "Deal Two"], page.Options("deal"));
        page.Post(new() { ["deal"] = page.Value("deal", "Deal Two") }, eventTarget: "deal");
        Assert.Contains("<td>Fries</td><td>Wedges</td>", page.Html);
        page.Post(new(), "Button1", file: Sheet("deal.xlsx"));
        Assert.Contains("alert('Menu already exists !')", page.Html);
        // Another file name with the same bytes is still refused as an existing menu.
        page.Post(new(), "Button1", file: ("deal;2.xlsx", Sheet("deal.xlsx").Item2));
        Assert.Contains("alert('Menu already exists !')", page.Html);
        page.Post(new(), "Button1", file: ("deal.xls", [1]));
        Assert.Contains("alert('Only .xlsx files can be imported !')", page.Html);
    }

    [Fact]
    public void Deal_added_by_hand_shows_in_the_deal_list()
    {
        var page = Import("c_deal.aspx", "deal.xlsx", "Family Deals");
        // With an empty price nothing is added, so only one "Deal Three" follows the two imported
        // deals.
        page.Post(new() { ["name"] = "Deal Three", ["price"] = "" }, "submit");
        page.Post(new() { ["name"] = "Deal Three", ["price"] = "2000", ["desc"] = "Two pizzas" }, "submit");
        Assert.Equal(["Deal One", "Deal Two", "Deal Three"], page.Options("deal"));
    }

    [Fact]
    public void Deal_option_added_shows_in_the_options_grid()
    {
        var page = Import("c_deal.aspx", "deal.xlsx", "Family Deals");
        page.Post(new() { ["deal"] = page.Value("deal", "Deal One") }, eventTarget: "deal");
        // An option with an empty first value is refused, so Pepsi never reaches the grid. Coke
        // and Sprite come from the sheet.
        page.Post(new() { ["opta"] = "", ["optb"] = "Pepsi" }, "add");
        page.Post(new() { ["opta"] = "7up", ["optb"] = "Dew" }, "add");
        Assert.Contains("<td>Coke</td><td>Sprite</td>", page.Html);
        Assert.Contains("<td>7up</td><td>Dew</td>", page.Html);
        Assert.DoesNotContain("Pepsi", page.Html);
    }

    [Fact]
    public void Meal_import_lists_the_subcategories_items_and_units()
    {
        var page = Import("c_meal.aspx", "meal.xlsx", "Fast Food");
        Assert.Equal(["Burgers"], page.Options("subcat"));
        Assert.Equal(["Zinger"], page.Options("item"));
        Assert.Equal(["Regular", "Large"], page.Options("unit"));
        page.Post(new(), "Button1", file: Sheet("meal.xlsx"));
        Assert.Contains("alert('Menu already exists !')", page.Html);
        page.Post(new(), "Button1", file: ("meal.xls", [1]));
        // The meal page's wording differs from the deal page's: "workbooks", not "files".
        Assert.Contains("alert('Only .xlsx workbooks can be imported !')", page.Html);
    }

    [Fact]
    public void Meal_unit_added_for_the_chosen_item_shows_in_the_unit_list()
    {
        var page = Import("c_meal.aspx", "meal.xlsx", "Fast Food");
        page.Post(new() { ["addb"] = "Family", ["price"] = "900" }, "btnunit");
        // The subcategory and item lists carry no "selected" option, and Post sends nothing for a
        // list with a size attribute. So this first post names no item and is refused.
        Assert.Contains("alert('Select a valid options from Subcategory and Item then press ADD !!')", page.Html);
        page.Post(new() { ["subcat"] = page.Value("subcat", "Burgers"), ["item"] = page.Value("item", "Zinger"), ["addb"] = "Medium", ["price"] = "550" }, "btnunit");
        Assert.Equal(["Regular", "Large", "Medium"], page.Options("unit"));
    }
}
