/*
 * Registers AutoMapper maps for the AggregatedData and AppGuard types. Entities map to DTOs, and
 * AppGuard models map to entities, each in one direction only; only AggregatedData and
 * AggregatedDataModel map both ways.
 */
using AutoMapper;
using FieldDataManagement.Domain.Entities;
using Zennovik.Core.Domain;
using Zennovik.Core.Domain.Models;

namespace Zennovik.Core.Business.Mapping;

public class BaseMapperProfile : Profile
{
    public BaseMapperProfile()
    {
        CreateMap<AggregatedData, AggregatedDataDto>();
        CreateMap<AggregatedData, AggregatedDataShortDto>();

        CreateMap<AggregatedData, AggregatedDataModel>()
            .ReverseMap();

        CreateMap<AppGuard, AppGuardDto>();
        CreateMap<AppGuardModel, AppGuard>();
        CreateMap<AppGuardClaim, AppGuardClaimDto>();
        CreateMap<AppGuardClaimModel, AppGuardClaim>();
    }
}
