/*
 * An aggregated value with its id and name, plus three transfer shapes: a DTO and a model that
 * copy all three properties, and a short DTO that keeps only Id and Value.
 */
namespace FieldDataManagement.Domain.Entities;

/// <summary>
/// A named value aggregated from field data.
/// </summary>
public class AggregatedData
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public double Value { get; set; }
}

public class AggregatedDataDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public double Value { get; set; }
}

public class AggregatedDataModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public double Value { get; set; }
}

public class AggregatedDataShortDto
{
    public Guid Id { get; set; }
    public double Value { get; set; }
}
