/*
 * Names the fields of a download center package listing as 57 members in lowercase column style.
 * None has an explicit value, so each member's number is its position, packageplatformmappingid 0
 * through maxreleaseandsp 56, and inserting or reordering members renumbers every later one.
 */
namespace DM2WebDB.DownloadCenter
{
    public enum EDCPacakgesColumn
    {
        packageplatformmappingid,
        packageid,
        packagename,
        packagelocation,
        packagesize,
        packagedescription,
        packagedescriptiontxt,
        readmelocation,
        bollink,
        validfrom,
        validto,
        visibleto,
        notvisibleto,
        earlypreviewusers,
        notificationusers,
        categoryname,
        subcategoryname,
        platformname,
        platformid,
        downloadtype,
        productversionname,
        recutnumber,
        vendor,
        softwareicon,
        installpreference,
        notificationcontent,
        packagestatus,
        bolcontent,
        readmecontent,
        createtime,
        modifiedtime,
        serverid,
        itemrank,
        reportdescription,
        reportformat,
        reportguid,
        includeChart,
        includeTable,
        reportname,
        reportrevision,
        priceweightage,
        customername,
        customerregcode,
        customerserial,
        minrelease,
        minservicepack,
        maxrelease,
        maxservicepack,
        whatsnew,
        appstorecategory,
        commcellguid,
        developerid,
        engineversion,
        certified,
        pushtostoreclients,
        /// <summary>
        /// The combined release-and-service-pack members are 55 and 56, separate from minrelease
        /// 44, minservicepack 45, maxrelease 46 and maxservicepack 47.
        /// </summary>
        minreleaseandsp,
        maxreleaseandsp
    }
}
