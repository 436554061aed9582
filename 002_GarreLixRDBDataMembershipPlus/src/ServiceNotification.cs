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
    /// Bits of an update status that make a change worth telling subscribers about; they are the
    /// EntityOpStatus bits Added, Updated and Deleted.
    /// </summary>
    [Flags]
    public enum CallerActionOption
    {
        Create = (int)EntityOpStatus.Added,
        Update = (int)EntityOpStatus.Updated,
        MarkForDelete = (int)EntityOpStatus.Deleted
    }
}
