namespace Zennovik.Core.Business.DataAccess;

public interface IRepository<T> where T : class
{
    IQueryable<T> Table { get; }

    /// <summary>
    /// The entity with that key, or null. With tracking it is the instance the context keeps, so
    /// changes made to it are saved; without, a copy that the context does not follow.
    /// </summary>
    T GetById(object id, bool tracking);
}
