/*
 * Hands out entity ids from one static counter; Create pre-increments, so after Init the first id
 * is 2, then 3, and so on.
 */
namespace GalriVo.ComponentSys
{
    public class EIDManager
    {
        public enum Flags : int
        {
            InvalidEID = 0
        }

        private static uint currentEID = 1;

        
        public static uint Create()
        {
            return currentEID += 1;
        }

        public static void Init()
        {
            currentEID = 1;
        }
    }
}
