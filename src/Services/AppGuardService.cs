/*
 * Reads and writes application guard records and their claims through EF Core and AutoMapper, and
 * publishes update messages through MassTransit. Queries return IQueryable projections to DTOs
 * built from the AutoMapper configuration, so filters that callers add run in the database.
 * Creates add and save through the context directly. Updates load the stored entity through a
 * repository, map the incoming model onto it, save, and then, unless sync is false, turn the
 * entity into a DatabaseSync message and publish it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zennovik.Core.Domain.Enums;
using Newtonsoft.Json; 
using System.Security.Claims; 
using Microsoft.AspNetCore.Http; 
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MassTransit;
using Microsoft.EntityFrameworkCore; 
using Zennovik.Core.Business.DataAccess;
using Zennovik.Core.Business.Services.Interfaces; 
using Zennovik.Core.Common; 
using Zennovik.Core.Domain;
using Zennovik.Core.Domain.Contracts; 
using Zennovik.Core.Domain.Models; 

namespace Zennovik.Core.Business.Services
{
    public class AppGuardService : IAppGuardService, ISyncService
    {
        private readonly BaseDbContext _dbContext;
        private readonly IMapper _mapper;
        private readonly IConfigurationProvider _configuration;
        private readonly IRepository<AppGuard> _repository;
        private readonly IRepository<AppGuardClaim> _repositoryClaim;
        private readonly IPublishEndpoint _publish;

        public AppGuardService(BaseDbContext context, IMapper mapper, IConfigurationProvider configuration, IRepository<AppGuard> repository, IRepository<AppGuardClaim> repositoryClaim, IPublishEndpoint publish)
        {
            _dbContext = context;
            _mapper = mapper;
            _configuration = configuration;
            _repository = repository;
            _repositoryClaim = repositoryClaim;
            _publish = publish;
        }

        public IQueryable<AppGuardDto> GetAppGuards()
        {
            // Deferred query; nothing runs until the caller enumerates it.
            return _repository.Table.ProjectTo<AppGuardDto>(_configuration);
        }

        public IQueryable<AppGuard> Get()
        {
            return _repository.Table; 
        }

        public IQueryable<AppGuardClaimDto> GetAppGuardClaims()
        {
            return _repositoryClaim.Table.ProjectTo<AppGuardClaimDto>(_configuration);
        }

        public async Task<AppGuardDto> CreateAysnc(AppGuard appGuard)
        {
            try
            {
                await _dbContext.AppGuards.AddAsync(appGuard);
                await _dbContext.SaveChangesAsync();

                // Maps only after saving, so the DTO reflects the entity as saved.
                return _mapper.Map<AppGuardDto>(appGuard);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public async Task<AppGuardClaimDto> CreateClaimAysnc(AppGuardClaimModel appGuard)
        {
            var entity = new AppGuardClaim();

            _mapper.Map(appGuard, entity);

            await _dbContext.AppGuardClaims.AddAsync(entity);
            await _dbContext.SaveChangesAsync(); 

            return _mapper.Map<AppGuardClaimDto>(entity);
        }

        public async Task<bool> UpdateClaimAysnc(AppGuardClaimModel appGuard, bool sync = true)
        {
            // The model is mapped onto the loaded entity, so properties the mapping does not set
            // keep their stored values.
            var entity = _repositoryClaim.GetById(appGuard.Id, true); 

            _mapper.Map(appGuard, entity);

            _dbContext.AppGuardClaims.Update(entity);
            var success = await _dbContext.SaveChangesAsync();

            // True when at least one row was written; the publish below happens whatever this
            // result is.
            var result = success > 0;
            if (sync)
            {
                // Publishing comes after SaveChangesAsync, so the message carries the state that
                // was saved.
                var data = await entity.ToDatabaseSyncObject(DBOperationType.Update);
                await SyncDataAsync(data);
            }

            return result; 
        }

        public async Task<bool> UpdateAysnc(AppGuardModel appGuard, bool sync = true)
        {
            try
            {
                // Same load, map, save and publish order as UpdateClaimAysnc.
                var entity = _repository.GetById(appGuard.Id, true); 

                _mapper.Map(appGuard, entity);

                _dbContext.AppGuards.Update(entity);
                var success = await _dbContext.SaveChangesAsync();

                var result = success > 0;
                if (sync)
                {
                    var data = await entity.ToDatabaseSyncObject(DBOperationType.Update);
                    await SyncDataAsync(data);
                }

                return result;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public Task<List<RolePermission>> GetRolePermissionsAsync(Guid roleId)
        {
            // ToList runs the query synchronously, and the list is wrapped in an already completed
            // task.
            return Task.FromResult(_dbContext.RolePermissions.Where(f => f.RoleId == roleId).ToList());
        }

        public Task<List<RolePermission>> GetRolePermissionsAsync(Guid[] roleIds)
        {
            // EF Core turns Contains over the array into an IN filter on RoleId; an empty array
            // gives an empty list.
            return Task.FromResult(_dbContext.RolePermissions.Where(f => roleIds.Contains(f.RoleId)).ToList());
        }

        public async Task<AppGuardDto> FindAsync(string applicationName, string controllerName, string action, string method)
        {
            // The filter runs after projection, so it compares DTO properties; all four values
            // must match, and the first match or null is returned. AsNoTracking keeps the results
            // out of the change tracker.
            return await _dbContext.AppGuards.AsNoTracking().ProjectTo<AppGuardDto>(_configuration).FirstOrDefaultAsync(u => u.ApplicationName == applicationName && u.ControllerName == controllerName && u.ActionName == action && u.HttpMethod == method);
        }

        public async Task<AppGuardDto> FindByIdAsync(Guid id)
        {
            return await _dbContext.AppGuards.AsNoTracking().ProjectTo<AppGuardDto>(_configuration).FirstOrDefaultAsync(u => u.Id == id);
        }

        /// <summary>
        /// The update methods await this after saving, so a failed publish surfaces to their
        /// callers.
        /// </summary>
        public Task SyncDataAsync(DatabaseSync data)
        {
            return _publish.Publish(data);
        }
    }
}
