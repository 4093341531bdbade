/*
 * Carries a batch's id, name, code and available stock behind the IRawMaterialMeta interface.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress;

using global::Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;

public class WpBatch : IRawMaterialMeta
{
	public int Id { get; set; }
	public string Name { get; set; }

	public string Code { get; set; }

    public decimal AvailableStocks { get; set; }
}
