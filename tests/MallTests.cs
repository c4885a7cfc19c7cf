/*
 * Loads ECMall from the test mall folder and from the shipped assets, then checks the parsed item
 * fields, the template-id lookup and the catalog lists. Init points AFileWrapper's base directory
 * at the chosen folder only for the call to mall.Init. Catalogs flattens every catalog into one
 * comparable string. DuplicateLogs counts the duplicate-ID log line, so a test can compare the
 * count before and after a load.
 */
using System.IO;
using System.Linq;
using Xunit;

public class MallTests
{
    static readonly string OwnDir = Path.Combine(Game.Dir, "data", "mall");

    static ECMall Init(ECMall mall, string dir)
    {
        Game.Ensure();
        AFileWrapper.af_SetBaseDir(dir);
        try
        {
            Assert.True(mall.Init());
        }
        finally
        {
            // Restored in finally, so a failing Init does not leave later file reads rooted in the
            // test folder.
            AFileWrapper.af_SetBaseDir(Game.Entry.AssetsPath);
        }
        return mall;
    }

    static string Catalogs(ECMall mall)
    {
        // Format is name:id/tid/showModel, with entries joined by commas and catalogs by
        // semicolons. An empty catalog gives just "Nothing:".
        return string.Join(";", mall.GetCatalogList().Select(c => c.Name + ":" + string.Join(",", c.ItemList.Select(e => e.ID + "/" + e.ItemTID + "/" + e.ShowModel))));
    }

    static int DuplicateLogs()
    {
        lock (Game.Log)
        {
            // The count grows across tests because Game.Log is shared, so callers compare against
            // a count taken before loading.
            return Game.Log.Count(l => l == "Failed to add duplicate mall item, ID: 11");
        }
    }

    [Fact]
    public void MallReadsEveryTagOfItsFile()
    {
        ECMall mall = Init(new ECMall(), OwnDir);
        ECMallItem i = mall.GetItem(11);
        Assert.Equal(new object[] { 11, "Full", 501, 12, true, true, false, true, 90, 5, 60, 3, 0x1Fu, 0xAu, 1000, 2000, 1, 4, 2, 75 },
                     new object[] { i.ID, i.Name, i.TemplID, i.Count, i.IsNew, i.IsHot, i.IsPromote, i.IsTimeLimit, i.OriginalPrice,
                                    i.RestrictLevelMin, i.RestrictLevelMax, i.RestrictVIPLevel, i.RestrictProf, i.RestrictGender,
                                    i.SellBeginTime, i.SellEndTime, i.BuyType, i.cmn_uselimit_to_buy, i.PaymentType, i.CurrentPrice });
        // The lookup must return the same instance that GetItem returns.
        Assert.Same(i, mall.FindItemByTid(501));
        Assert.Equal(501, mall.GetCatalogList()[0].ItemList[2].ItemTID);

        ECMall shipped = Init(new ECMall(), Game.Entry.AssetsPath);
        Assert.Equal("Potions:1/30001/False;Mounts:2/40002/True", Catalogs(shipped));
        Assert.Equal("Mount Saddle", shipped.FindItemByTid(40002).Name);
    }

    [Fact]
    public void MallKeepsFirstDuplicateAndZeroesWhatIsMissingAlsoOnReload()
    {
        int logs = DuplicateLogs();
        ECMall mall = Init(new ECMall(), OwnDir);
        Assert.Equal(logs + 1, DuplicateLogs());
        Assert.Equal("Full", mall.GetItem(11).Name);
        Assert.Null(mall.FindItemByTid(503));
        // Item 12 lacks these fields in the file, so both read back as zero.
        Assert.Equal("0|0", mall.GetItem(12).Count + "|" + mall.GetItem(12).BuyType);
        string lists = "Shop:12/502/True,99/0/False,11/501/False;Nothing:";
        Assert.Equal(lists, Catalogs(mall));

        // Re-initialising the same instance must give the same lists rather than appended ones,
        // and it logs the duplicate once more.
        Init(mall, OwnDir);
        Assert.Equal(lists, Catalogs(mall));
        Assert.Equal(502, mall.GetItem(12).TemplID);
        Assert.Equal(logs + 2, DuplicateLogs());
    }
}
