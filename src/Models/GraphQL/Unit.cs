namespace Dorbeza.Models.GraphQL;

/// <summary>
/// Used in place of 'void' where a return value is required but there is no information to return
/// </summary>
public class Unit
{
}
