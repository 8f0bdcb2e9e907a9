namespace IxmeNo
{
    /// <summary>
    /// Return value of a list operation kept in the session (CONTACT_LIST_RETURN_VALUE).
    /// </summary>
    public enum ERROR
    {
        ERR_NO
    }

    /// <summary>
    /// Operation type kept in the session (APPLICATION_OPERATION_TYPE).
    /// </summary>
    public enum OperationTypeEnum
    {
        NONE
    }

    /// <summary>
    /// Result of a database read; 0 and 1 as Main's twin methods return them.
    /// </summary>
    public enum DBERR
    {
        SUCC = 0,
        FAIL = 1
    }

    /// <summary>
    /// Result of a contact-list upload or delete. The values are the literal codes the upload page
    /// also returns (0 success, 4 database error, 5 busy, 6 undefined, 7 deleted).
    /// </summary>
    public enum UPLOADERROR
    {
        NO_ERROR = 0,
        NO_FILE = 1,
        INVALID_CSV = 2,
        UNSUPPORTED_TYPE = 3,
        DB_ERROR = 4,
        DB_BUSY = 5,
        UNDEFINED = 6,
        CONTACT_DELETE_SUCCESSFUL = 7
    }

    /// <summary>
    /// Column positions of a contact list (23 columns), in the order of the contacts insert. The
    /// upload reads its values in ascending order as the CSV column of each insert field, so the
    /// first 23 values are 0..22. The layout has five URL columns (image, ring, st, nd, th); the
    /// fourth URL name shares the last position, which keeps that order.
    /// </summary>
    public enum CONTACTLIST
    {
        EEXT_FLAG = 0,
        ECONTACT_NAME = 1,
        ELAST_NAME = 2,
        EFIRST_NAME = 3,
        ECONTACT_TYPE = 4,
        EDOOR_NO = 5,
        ESENSOR_NO = 6,
        EPHONE_OFFICE = 7,
        EPHONE_MOBILE = 8,
        EPHONE_HOME = 9,
        EEMAIL = 10,
        ECOMPANY_NAME = 11,
        EDEPARTMENT = 12,
        ESECTION = 13,
        EADDRESS = 14,
        EPOSTCODE = 15,
        EFAX = 16,
        EIMAGE_URL = 17,
        ERING_URL = 18,
        ESTART_URL = 19,
        ENEXT_URL = 20,
        ETHIRD_URL = 21,
        EMEMO = 22,
        EFOURTH_URL = 22
    }

    /// <summary>
    /// Column positions of the second contact-list layout (25 columns or more): the 23 columns of
    /// the first layout, EILLEGAL_END as the last inserted position, then the internal phone
    /// numbers and their maximum length.
    /// </summary>
    public enum CONTACTLISTV2
    {
        EEXT_FLAG = 0,
        ECONTACT_NAME = 1,
        ELAST_NAME = 2,
        EFIRST_NAME = 3,
        ECONTACT_TYPE = 4,
        EDOOR_NO = 5,
        ESENSOR_NO = 6,
        EPHONE_OFFICE = 7,
        EPHONE_MOBILE = 8,
        EPHONE_HOME = 9,
        EEMAIL = 10,
        ECOMPANY_NAME = 11,
        EDEPARTMENT = 12,
        ESECTION = 13,
        EADDRESS = 14,
        EPOSTCODE = 15,
        EFAX = 16,
        EIMAGE_URL = 17,
        ERING_URL = 18,
        ESTART_URL = 19,
        ENEXT_URL = 20,
        ETHIRD_URL = 21,
        EMEMO = 22,
        EILLEGAL_END = 22,
        EPHONE_OFFICE_INTERNAL = 23,
        EPHONE_MOBILE_INTERNAL = 24,
        EPHONE_HOME_INTERNAL = 25,
        PHONE_INTERNAL_MAXLENGTH = 64
    }
}

// Namespaces named by using directives of the pages; nothing in them is used.
namespace FenroMex.Logger
{
}

namespace LogFacility
{
}
