/*
 * Rebuilds the static map from lottery product names to iiko product ids. It fetches the iiko
 * nomenclature, picks a unit of measure, and finds or creates the lottery folder group. It then
 * reads product lists for three lottery types from the VelvoLia client and matches each name to a
 * product in that group, creating any that are missing. Deleted matches are restored in one batch,
 * and any the restore reports as failed are replaced by new products. An exception is logged and
 * stops the run, leaving the map holding only the entries added before it.
 */
using LormeDor.Front.VelvoLia.Models.ApiClients;
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.iiko;
using LormeDor.Front.VelvoLia.Properties;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.VelvoLia.Models
{
    public static class IikoHelper
    {
        public static void GenerateProductsList()
        {
            try
            {
                // The re-check button runs this again, so the mapping is rebuilt from scratch.
                LotteryHelper.ProductsList.Clear();
                IikoApiClient iikoApiClient = new IikoApiClient();
                VelvoLiaApiClient velvoLiaApiClient = new VelvoLiaApiClient();
                var deletedProducts = new List<IikoEntity>();
                (List<IikoEntity> productsList, List<IikoEntity> groupsList, List<IikoEntity> measureUnitsList) =
                    iikoApiClient.GetNomenclature();
                // A null in any of the three lists means the nomenclature request failed, so the
                // run stops here with the client's last request error in the message.
                if (groupsList == null || productsList == null || measureUnitsList == null)
                {
                    throw new Exception(
                        $"Cannot get nomenclature from API server:\n{IikoApiClient.LastRequestError}");
                }

                // The unit is the first whose lowercased name contains the first substring, else
                // the second, else simply the first unit. An empty unit list makes First throw,
                // which the outer handler logs.
                var mainUnitOfMeasure =
                    measureUnitsList.FirstOrDefault(x => x.Name.ToLower().Contains("шт"));
                if (mainUnitOfMeasure == null)
                {
                    mainUnitOfMeasure = measureUnitsList.FirstOrDefault(x => x.Name.ToLower().Contains("порц"));
                }

                if (mainUnitOfMeasure == null)
                {
                    mainUnitOfMeasure = measureUnitsList.First();
                }

                // Non-deleted groups with the configured folder name are preferred. If every match
                // is deleted, each one is renamed and a fresh group is added below. No match at
                // all also leaves group null and creates one.
                var productsGroups =
                    groupsList.Where(x => x.Name == Settings.Default.LotteryIikoFolderName);
                IikoEntity group = null;
                if (productsGroups != null)
                {
                    group = productsGroups.FirstOrDefault(x => !x.Deleted);
                    if (group == null)
                    {
                        foreach (IikoEntity productsGroup in productsGroups)
                        {
                            iikoApiClient.RenameDeletedGroup(productsGroup);
                        }
                    }
                }

                if (group == null)
                {
                    group = iikoApiClient.AddGroup(Settings.Default.LotteryIikoFolderName);
                }


                List<ProductInfoBase> lotteryProducts =
                    velvoLiaApiClient.GetProductsList(new LotteryType(
                        $"{LotteryTypeName.NUMBER_LOTTERY}"));
                lotteryProducts.AddRange(velvoLiaApiClient.GetProductsList(new LotteryType(
                    $"{LotteryTypeName.INSTANTLY_LOTTERY}")));
                lotteryProducts.AddRange(velvoLiaApiClient.GetProductsList(new LotteryType(
                    $"{LotteryTypeName.BINGO_LOTTERY}")));

                // Only products directly under the chosen group are candidates, so a same-named
                // product in another folder is never reused.
                var productsByGroup = productsList.Where(x =>
                        x.Parent == group.Id)
                    .ToList();
                foreach (ProductInfoBase lotterryProduct in lotteryProducts)
                {
                    var existsProduct =
                        productsByGroup.FirstOrDefault(x => x.Name == lotterryProduct.ProductName && !x.Deleted);
                    // This branch runs when the name exists in the group only as deleted items.
                    // The one with the largest Num is taken: for Nums "12" and "40", the "40" item
                    // is chosen.
                    if (existsProduct == null &&
                        productsByGroup.Any(x => x.Name == lotterryProduct.ProductName))
                    {
                        try
                        {
                            existsProduct = productsByGroup.First(y => long.Parse(y.Num) ==
                                                                       productsByGroup
                                                                           .Where(x => x.Name ==
                                                                                       lotterryProduct.ProductName)
                                                                           .Max(x => long.Parse(x.Num)));
                        }
                        catch (Exception)
                        {
                            // A Num that long.Parse cannot read lands here, and the first item
                            // with the name is used instead.
                            existsProduct =
                                productsByGroup.First(x => x.Name == lotterryProduct.ProductName);
                        }
                    }

                    // With no candidate in the group, a new GOODS product is created under the
                    // group with the chosen unit.
                    if (existsProduct == null)
                    {
                        existsProduct =
                            iikoApiClient.AddProduct(lotterryProduct.ProductName, group.Id, mainUnitOfMeasure.Id, "GOODS");
                    }

                    // A deleted match is mapped now anyway and queued for the batch restore below.
                    if (existsProduct.Deleted)
                    {
                        deletedProducts.Add(existsProduct);
                    }

                    LotteryHelper.ProductsList.Add(lotterryProduct.ProductName, existsProduct.Id);
                }

                if (deletedProducts.Count() > 0)
                {
                    var result = iikoApiClient.RestoreProducts(deletedProducts);
                    if (result != null && result.Count > 0)
                    {
                        foreach (IikoEntity deletedProduct in deletedProducts)
                        {
                            // An entry whose value mentions the item's name is read as a failed
                            // restore for that item; an entry with no value names none.
                            if (result.FirstOrDefault(x
                                => x.Value != null && x.Value.Contains(deletedProduct.Name)) != null)
                            {
                                //Не получилось восстановить продукт, удаляем его из нашего списка, и создаём новый.
                                var deletetedProductInList = LotteryHelper.ProductsList.First(x =>
                                    x.Value == deletedProduct.Id);
                                // The name is removed first so that it can be added again with the
                                // replacement product's id.
                                LotteryHelper.ProductsList.Remove(deletetedProductInList.Key);
                                var newProduct = iikoApiClient.AddProduct(deletetedProductInList.Key, group.Id,
                                    mainUnitOfMeasure.Id, "GOODS");
                                LotteryHelper.ProductsList.Add(deletetedProductInList.Key, newProduct.Id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing is rethrown, so the caller gets no sign of failure other than this log
                // entry.
                PluginContext.Log.Error($"{ex}");
            }
        }
    }
}
