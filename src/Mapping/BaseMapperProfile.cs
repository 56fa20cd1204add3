using AutoMapper;
using FieldDataManagement.Domain.Entities;

namespace Zennovik.Core.Business.Mapping;

public class BaseMapperProfile : Profile
{
    public BaseMapperProfile()
    {
        CreateMap<AggregatedData, AggregatedDataDto>();
        CreateMap<AggregatedData, AggregatedDataShortDto>();

        // ReverseMap also allows mapping from the model back to the entity.
        CreateMap<AggregatedData, AggregatedDataModel>()
            .ReverseMap();
    }
}
