using Microsoft.EntityFrameworkCore;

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
        if (!tracking && entity != null)
        {
            _context.Entry(entity).State = EntityState.Detached;
        }

        return entity;
    }
}
