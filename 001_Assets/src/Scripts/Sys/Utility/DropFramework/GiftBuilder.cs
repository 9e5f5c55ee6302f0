/*
 * Generic base for builders that turn a finished Gift into a T. The default CreateByGift returns
 * null, and the empty interface gives every builder a shared non-generic type.
 */
using GalriVo.Utility.Tools;

namespace GalriVo.DropFramework
{
    /// <summary>
    /// 折掉掉落物品的生成器接口,通用结构
    /// </summary>
    public interface BaseGiftBuilderInterface
    {
    }
    // 抽象工厂的泛化+方法的两层结构构造
    public class BaseGiftBuilder<T> : BaseGiftBuilderInterface where T : class
    {
        public BaseGiftBuilder()
        {
        }

        public virtual T CreateByGift(Gift gift)
        {
            return null;
        }
    }
}
