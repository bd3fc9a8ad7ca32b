using System;

namespace misalia
{
    class ClsPublic
    {
        public static Object Pub_Protocol = "88";
        public static Boolean Pub_Protocol_Flag = false;
        public static Object xmlAdaptor = new XmlControlAdaptor();
        public static Object Pub_Envelop = new EnvelopInfo();
        public static Object Global_Tax_Card = new misalia.Bean.ClsTaxCard();
    }
}
