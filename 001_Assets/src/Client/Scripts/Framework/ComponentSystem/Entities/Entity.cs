/*
 * Base for per-entity state records: holds the entity id and offers AssignData and ReleaseData
 * overloads that do nothing unless a subclass overrides them.
 */
namespace GalriVo.ComponentSys
{
    public class Entity
    {
        public uint EID;

        public Entity() { }

        public virtual void AssignData(object obj, params string[] parameters) { }

        public virtual void AssignData(object obj, params int[] parameters) { }

        public virtual void AssignData(object obj, params object[] parameters) { }

        public virtual void ReleaseData() { }
    }
}
