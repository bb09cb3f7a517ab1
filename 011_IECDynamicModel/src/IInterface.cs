/*
 * Declares contracts for named model elements carrying a description id, type and presence
 * condition; INSDAttribute adds Fc, an editable value, nullable configurability and a type kind.
 */
namespace IECDynamicModel
{
  public interface IDataBase
  {
    /// <summary>
    /// Gets the DescId.
    /// </summary>
    string DescId { get; }

    string Name { get; set; }

    string Type { get; }
    string PresCond { get; }
    string PresCondArgs { get; }
  }

  public interface INSDAttribute : IDataBase
  {
    string Fc { get; }
    string Value { get; set; }
    bool? Configurable { get; set; }
    string TypeKind { get; }
  }
}
