/*
 * Generic repository over BaseDbContext. GetById uses Find, which checks tracked entities before
 * it queries. Without tracking it returns a copy built from the entry's current values, and a miss
 * stays null.
 */
namespace Zennovik.Core.Business.DataAccess;

public class Repository<T> : IRepository<T> where T : class
{
    private readonly BaseDbContext _context;

    public Repository(BaseDbContext context)
    {
        _context = context;
    }

    public IQueryable<T> Table => _context.Set<T>();

    public T GetById(object id, bool tracking)
    {
        var entity = _context.Set<T>().Find(id);
        return tracking || entity == null ? entity : (T)_context.Entry(entity).CurrentValues.ToObject();
    }
}
