/*
 * Loads the mall's item and catalog definitions from Configs/malldata.xml through AFileWrapper and
 * keeps them in memory for lookup. LoadMallData parses the XML with Mono's SecurityParser. Entries
 * under item_list become ECMallItem objects keyed by id, and entries under mall_tree become
 * ECMallCatalog lists of ECMallCatalogItem. A final pass then copies each catalog entry's template
 * ID from its matching item. Init only wraps LoadMallData; GetItem, FindItemByTid and
 * GetCatalogList read the loaded data.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Globalization;
using Mono.Xml;
using UnityEngine;

/// <summary>
/// A simple mall system
/// </summary>

public class ECMall
{
    /// <summary>
    /// Items keyed by their id attribute; the first item with a given id is kept, and later
    /// duplicates are logged and dropped.
    /// </summary>
    private Dictionary<int, ECMallItem> ItemMap = new Dictionary<int, ECMallItem>();
    /// <summary>
    /// Cleared by LoadMallData like ItemMap, so loading again gives the same lists.
    /// </summary>
    private List<ECMallCatalog>         CatalogList = new List<ECMallCatalog>();

    public int focusKind { get; set; }

    ////////////////////////////////////////////////////////////////
    // Public Members

    // Get item from memory maintained by this class
    public ECMallItem GetItem(int iID)
    {
        ECMallItem item = null;

        // An unknown id gives null instead of an exception.
        if (!ItemMap.TryGetValue(iID, out item))
            return null;

        return item;
    }

    // Find item from memory maintained by this class with template ID
    public ECMallItem FindItemByTid(int tid)
    {
        // Linear scan over all items; if several share a template ID, which one is returned
        // depends on dictionary enumeration order.
        foreach (KeyValuePair<int, ECMallItem> p in ItemMap)
        {
            if (p.Value.TemplID == tid)
            {
                return p.Value;
            }
        }
        return null;
    }

    // Get mall catalog list
    public List<ECMallCatalog> GetCatalogList()
    {
        // Returns the live list, so callers see it cleared and refilled by the next LoadMallData.
        return CatalogList;
    }
    ////////////////////////////////////////////////////////////////

    // Load mall data from malldata.xml
    public bool LoadMallData()
    {

        const string strMallFile = "Configs/malldata.xml";

        // Cleared before reading, so a parse exception part way through leaves only what was
        // parsed up to that point.
        ItemMap.Clear();
        CatalogList.Clear();
		// Reads through AFileWrapper, the same layer that ECGame.InitAFilePacks sets up.
		string sText = AFileWrapper.af_ReadAllText(strMallFile);

        SecurityParser SP = new SecurityParser();
        SP.LoadXml(sText);

        SecurityElement SE = SP.ToXml();
        // Only the root's children tagged item_list or mall_tree are used; other tags are skipped.
        foreach (SecurityElement node1 in SE.Children)
        {
            if (node1 == null)
                continue;

            if (node1.Tag == "item_list")
            {
                foreach (SecurityElement node2 in node1.Children)
                {
                    if (node2 == null)
                        continue;

                    ECMallItem Item = new ECMallItem();
                    // Convert.ToInt32 turns a missing attribute (null) into 0, while non-numeric
                    // text throws FormatException and ends the whole load.
                    Item.ID = Convert.ToInt32(node2.Attribute("id"));

                    // Child tags are matched one by one: unknown tags are ignored, and a repeated
                    // tag overwrites the earlier value.
                    foreach (SecurityElement node3 in node2.Children)
                    {
                        if (node3 == null)
                            continue;

                        if (node3.Tag == "name")
                        {
                            Item.Name = node3.Attribute("value");
                        }
                        else if (node3.Tag == "templ_id")
                        {
                            Item.TemplID = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "count")
                        {
                            string value = node3.Attribute("value");
                            // An empty value string gives 0 instead of a parse error.
                            Item.Count = value.Length != 0 ? Convert.ToInt32(value) : 0;
                        }
                        else if (node3.Tag == "is_new")
                        {
                            // Convert.ToBoolean accepts only True or False text, in any case; any
                            // other text throws.
                            Item.IsNew = Convert.ToBoolean(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "is_hot")
                        {
                            Item.IsHot = Convert.ToBoolean(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "is_promote")
                        {
                            Item.IsPromote = Convert.ToBoolean(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "is_time_limit")
                        {
                            Item.IsTimeLimit = Convert.ToBoolean(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "original_price")
                        {
                            Item.OriginalPrice = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "restrict_level_min")
                        {
                            Item.RestrictLevelMin = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "restrict_level_max")
                        {
                            Item.RestrictLevelMax = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "restrict_vip_level_min")
                        {
                            Item.RestrictVIPLevel = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "restrict_prof")
                        {
                            string strProf = node3.Attribute("value");
                            // The first two characters are dropped and the rest is parsed as hex,
                            // so a value like 0x1F yields 31.
                            Item.RestrictProf = UInt32.Parse(strProf.Substring(2),
                                                             NumberStyles.HexNumber);
                        }
                        else if (node3.Tag == "restrict_gender")
                        {
                            string strGender = node3.Attribute("value");
                            Item.RestrictGender = UInt32.Parse(strGender.Substring(2),
                                                               NumberStyles.HexNumber);
                        }
                        else if (node3.Tag == "sell_begin_time")
                        {
                            Item.SellBeginTime = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "sell_end_time")
                        {
                            Item.SellEndTime = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "need_input_num")
                        {
                            // BuyType ends as 1 when the value is true (the buyer enters a
                            // quantity), otherwise 0.
                            Item.BuyType = 0;
                            bool isInput = Convert.ToBoolean(node3.Attribute("value"));
                            if (isInput)
                            {
                                Item.BuyType = 1;
                            }
                        }
                        else if (node3.Tag == "cmn_uselimit_to_buy")
                        {
                            Item.cmn_uselimit_to_buy = Convert.ToInt32(node3.Attribute("value"));
                        }
                        else if (node3.Tag == "payments")
                        {
                            // Only the first payment child is read; its type and price attributes
                            // fill PaymentType and CurrentPrice.
                            SecurityElement payNode = node3.Children[0] as SecurityElement;
                            Item.PaymentType = Convert.ToInt32(payNode.Attribute("type"));
                            Item.CurrentPrice = Convert.ToInt32(payNode.Attribute("price"));
                        }
                    }

                    // The later duplicate is fully parsed before it is dropped here.
                    if (ItemMap.ContainsKey(Item.ID))
                    {
                        Debug.Log(string.Format("Failed to add duplicate mall item, ID: {0}",
                                                     Item.ID));
                    }
                    else
                    {
                        ItemMap[Item.ID] = Item;
                    }
                }
            }
            else if (node1.Tag == "mall_tree")
            {
                foreach (SecurityElement node2 in node1.Children)
                {
                    if (node2 == null)
                        continue;

                    ECMallCatalog Catalog = new ECMallCatalog();
                    // A catalog with no children is still added, with an empty ItemList.
                    Catalog.Name = node2.Attribute("name");

                    if (node2.Children != null)
                    {
                        foreach (SecurityElement node3 in node2.Children)
                        {
                            if (node3 == null)
                                continue;

                            ECMallCatalogItem CatalogItem = new ECMallCatalogItem();
                            CatalogItem.ID = Convert.ToInt32(node3.Attribute("id"));
                            CatalogItem.ShowModel = Convert.ToBoolean(node3.Attribute("showmodel"));
                            Catalog.ItemList.Add(CatalogItem);
                        }
                    }

                    CatalogList.Add(Catalog);
                }
            }
        }

        // Fill all mall catalog item with ECMallItem
        foreach (ECMallCatalog catalog in CatalogList)
        {
            // Done after the whole document is read, so it works whichever section comes first; a
            // catalog ID with no loaded item gets ItemTID 0.
            foreach (ECMallCatalogItem catalogItem in catalog.ItemList)
            {
                ECMallItem item = GetItem(catalogItem.ID);
                catalogItem.ItemTID = (null != item ? item.TemplID : 0);
            }
        }

        // Parse errors come out as exceptions, not as a false result.
        return true;
    }

    public virtual bool Init()
    {
        if (!LoadMallData())
        {
            Debug.Log("Failed to load mall data");
            return false;
        }

        return true;
    }
}

/// <summary>
/// Mall goods item definition
/// </summary>
public class ECMallItem
{
	public int ID;
    public string Name;
    public int TemplID;
    public int Count;
    public bool IsNew;
    public bool IsPromote;
    public bool IsHot;
    public bool IsTimeLimit;
    public int OriginalPrice;
    public int RestrictLevelMin;
    public int RestrictLevelMax;
    public int RestrictVIPLevel;
    /// <summary>
    /// Both masks are parsed from hex text by LoadMallData.
    /// </summary>
    public System.UInt32 RestrictProf;
    public System.UInt32 RestrictGender;
    public int SellBeginTime;
    public int SellEndTime;
    public int cmn_uselimit_to_buy;
    public int BuyType = 0; //0.buy ,1,input num
    public int PaymentType;
    public int CurrentPrice;
}

/// <summary>
/// One mall catalog
/// </summary>
public class ECMallCatalog
{
    public string Name;
    public List<ECMallCatalogItem> ItemList = new List<ECMallCatalogItem>();
}

/// <summary>
/// One mall catalog item definition
/// </summary>
public class ECMallCatalogItem
{
    /// <summary>
    /// Refers to ECMallItem.ID, the key of ItemMap.
    /// </summary>
    public int ID;
    /// <summary>
    /// Copied from the matching ECMallItem.TemplID after loading, or 0 when no item has this ID.
    /// </summary>
    public int ItemTID;
    public bool ShowModel;
}
