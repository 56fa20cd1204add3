namespace Zennovik.Core.Business.DataAccess;

public interface IRepository<T> where T : class
{
    IQueryable<T> Table { get; }

    /// <summary>
    /// The entity with that key, or null. With tracking the context keeps the instance, so changes
    /// made to it are saved.
    /// </summary>
    T GetById(object id, bool tracking);
}
