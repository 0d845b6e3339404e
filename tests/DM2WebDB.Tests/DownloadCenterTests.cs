/*
 * Tests the download-center data access with no database server reachable: package saves and
 * reads, lookup-entity saves and the visibility query. Save and read calls report the failure
 * through errorDetail on the returned object, while the visibility call lets the SqlException
 * escape. The logged command text shows which procedure ran and what was sent.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using AppMsg;
using DM2WebDB.DownloadCenter;
using Xunit;

namespace DM2WebDB.Tests
{
    public class DownloadCenterTests
    {
        [Fact]
        public void SavePackageSendsThePackageXmlAndReportsTheFailure()
        {
            int packageId = new Random().Next(100000, 999999);
            DCPackage saved = null;
            // The package is serialized to XML under an App_DCPackage root and sent as one
            // parameter.
            string log = TestLog.During(() => saved = new dbPackage().SavePackage(new DCPackage { packageId = packageId, rank = 3 }));
            // The failed call sets 10063, which no operation code defines, so it is folded to 10062.
            Assert.Equal(10062, saved.errorDetail.errorCode);
            Assert.Contains("Executing [DCSavePackage] with @PackageXML:[<App_DCPackage>", log);
            Assert.Contains("<packageId>" + packageId + "</packageId>", log);
            Assert.Contains("<rank>3</rank>", log);
        }

        [Fact]
        public void ReadmeLookupReadsThePackageAndCarriesItsFailure()
        {
            int packageId = new Random().Next(100000, 999999);
            DCPackage package = null;
            string log = TestLog.During(() => package = new dbPackage().GetPackageReadmeFilenameAndMime(packageId));
            // This read keeps 10063 as it was set, unlike the save above.
            Assert.Equal(10063, package.errorDetail.errorCode);
            Assert.Contains("Executing [DCGetPackage] with @packageId:[" + packageId + "]", log);
        }

        [Fact]
        public void SaveLookupEntitiesHandsEachEntityToTheSaveOfItsType()
        {
            string tag = Guid.NewGuid().ToString("N");
            DCLookupEntity category = new DCLookupEntity { entityType = DCEntityType.Category, id = 5, name = "cat-" + tag };
            DCSubCategory subCategory = new DCSubCategory { entityType = DCEntityType.SubCategory, id = 6, name = "sub-" + tag, categoryId = "5" };
            // A sub-category entity that is no DCSubCategory cannot be saved as one.
            DCLookupEntity plain = new DCLookupEntity { entityType = DCEntityType.SubCategory, id = 7, name = "plain-" + tag };
            DCSaveLookupEntityReq req = new DCSaveLookupEntityReq();
            // The order matters, because the response's list is compared in this same order.
            req.entitiesToSave.AddRange(new[] { category, subCategory, plain });

            DCSaveLookupEntityResp resp = null;
            string log = TestLog.During(() => resp = new dbDCLookupEntity().SaveLookupEntities(req));

            // One failed entity makes the whole result Failed, and the response hands back the
            // same entity objects.
            Assert.Equal(DCOperationResult.Failed, resp.result);
            Assert.Equal(new[] { category, subCategory, plain }, resp.entitiesToSave);
            // Entities that are saved are marked NEW before sending, and the command logs that as
            // @i_Attribute:[1].
            Assert.All(new[] { category, subCategory }, e => Assert.Equal(DCEntityAttrib.NEW, e.attribute));
            Assert.Contains("Executing [DCSaveCategory] with @i_CategoryId:[5] , @i_Name:[cat-" + tag + "] , @i_Description:[] , @i_Attribute:[1]", log);
            // A sub-category also sends its parent categoryId.
            Assert.Contains("Executing [DCSaveSubCategory] with @i_SubCategoryId:[6] , @i_CategoryId:[5] , @i_Name:[sub-" + tag + "] , @i_Description:[] , @i_Attribute:[1]", log);
            Assert.Equal(10062, subCategory.errorDetail.errorCode);
            // The plain entity is skipped before any command is built.
            Assert.DoesNotContain("plain-" + tag, log);
        }

        [Fact]
        public void VisibilityAndEarlyPreviewAreAskedForAllPackagesAndGuidsAtOnce()
        {
            string tag = Guid.NewGuid().ToString("N");
            List<DCPackage> packages = new List<DCPackage> { new DCPackage { packageId = 11 }, new DCPackage { packageId = 12, isPresentOnVisibleTo = true } };
            dbPackage db = new dbPackage();

            // The user and group GUIDs and the package ids are each joined with commas into one
            // parameter, so a single query covers all packages.
            string log = TestLog.During(() => Assert.ThrowsAny<SqlException>(() => db.populateEarlyPreviewAndVisibleToStatus(packages, new List<string> { "user-" + tag, "group-" + tag })));

            Assert.Contains("Executing [DCGetUserPackageVisibility] with @UserAndGroupGuids:[user-" + tag + ",group-" + tag + "] , @PackageIdList:[11,12]", log);
            // The failed query leaves flags already set on the packages as they were.
            Assert.True(packages[1].isPresentOnVisibleTo);
            Assert.False(packages[0].isPresentOnEarlyPreview);
        }
    }
}
