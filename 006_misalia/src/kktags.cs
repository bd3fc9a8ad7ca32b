/*
 * Node paths and names used when the upload reply is rewritten: the reply root, its return item,
 * the invoice-number node added to it and the form its text is written in.
 */
namespace misalia
{
    class kktags
    {
        public const string returndata = "//returndata";
        public const string returnitem = "//returnitem";
        public const string fphm = "fphm";
        public const string content_format = "text";
    }
}
