/*
 * Builds a drop card by name. It searches the DropCard namespace for a type whose
 * DropCardAttribute Name field equals name, creates it with cardData as the constructor argument,
 * and returns null if the result is not a BaseDropCard.
 */
using GalriVo.Utility.Tools;
using GalriVo.Utility;

namespace GalriVo.DropFramework
{
    public static class DropCardCreater
    {
        static string _MyNameSpace = "GalriVo.DropFramework.DropCard";
        public static BaseDropCard GetDropCard(string name, DropBuilder.Card cardData)
        {
            AttributeFactory<DropCardAttribute> fc = new AttributeFactory<DropCardAttribute>(_MyNameSpace);
            var objs = fc.FindObjectToCreateByField(name, "Name", 0, new object[] { cardData });
            var obj = objs as BaseDropCard;
            if (obj != null)
                return obj;

            return null;
        }
    }//end of class

}
