using System;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A subscriber told of entity changes by MembershipPlusRepoBase.OnEntityUpdated; entity is the
    /// JSON text of the changed entity.
    /// </summary>
    public interface IServiceNotificationCallback
    {
        void EntityChanged(EntitySetType SetType, int Status, string entity);
    }

    /// <summary>
    /// Bits of an update status that make a change worth telling subscribers about.
    /// </summary>
    [Flags]
    public enum CallerActionOption
    {
        Create = 1,
        Update = 2,
        MarkForDelete = 4
    }
}
