// The jobs of the site's pages, driven over HTTP as a browser does, against the README's start command.
public class PageTests : IClassFixture<Site>
{
    static int shops;

    // Creates a campaign through c_campaign.aspx and returns its shop name.
    static string CreateCampaign()
    {
        string shop = "Shop " + Interlocked.Increment(ref shops);
        var page = new Browser("c_campaign.aspx");
        page.Post(new() { ["branch"] = shop + " branch", ["Print"] = "1", ["name"] = "Kitchen", ["ip"] = "127.0.0.1", ["company"] = shop, ["branchno"] = "7", ["user"] = "login", ["pwd"] = "secret" }, "submit");
        Assert.Contains("alert('Campaign Created Successfully')", page.Html);
        return shop;
    }

    static Browser Open(string page, string shop)
    {
        var browser = new Browser(page);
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
        Assert.Equal(["Cantt"], page.Options("areas"));
    }

    [Fact]
    public void Meal_subcategory_and_item_of_the_branch_show_in_their_lists()
    {
        var page = Open("c_meal.aspx", CreateCampaign());
        page.Post(new() { ["addc"] = "" }, "btnsubcat");
        page.Post(new() { ["addc"] = "Pizza" }, "btnsubcat");
        Assert.Equal(["Pizza"], page.Options("subcat"));
        page.Post(new() { ["adda"] = "Fajita", ["desc"] = "Chicken and peppers" }, "btnitem");
        Assert.Equal(["Fajita"], page.Options("item"));
    }
}
