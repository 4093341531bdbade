/*
 * Declares product and product licence routes as a Refit client. The id lookup and the search
 * share a fixed query: published products, ordered by modification time, 100 per page. Licence
 * routes create, update and delete by id, with the model sent as the JSON body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiProductsV1 : IRestApiEndpoint
	{
		[Get("/products/{productId}")]
		Task<WpProduct> GetProduct(int productId);

		/// <summary>
		/// Ids are joined with commas under the key ids, so [5, 9] gives ids=5,9.
		/// return_parents=true appears only in this template, not in the search route.
		/// </summary>
		[Get("/products?status=publish&filter[order]=asc&filter[orderby]=modified&filter[date_query][column]=post_modified_gmt&return_parents=true&per_page=100")]
		Task<IList<WpProduct>> GetProducts([AliasAs("ids"), Query(Refit.CollectionFormat.Csv)] IEnumerable<int> productIds);
		
		/// <summary>
		/// Unlike the lookups around it, this route adds no fixed filters, so status, order and
		/// page size are left to the server.
		/// </summary>
		[Get("/products")]
		Task<IList<WpProduct>> GetProductsInCategories([AliasAs("category"),Query(Refit.CollectionFormat.Csv)] IEnumerable<int> categoryIds);

		[Get("/products?status=publish&filter[order]=asc&filter[orderby]=modified&filter[date_query][column]=post_modified_gmt&per_page=100")]
		Task<IList<WpProduct>> GetProductsUsingSearch([AliasAs("search")] string searchKeyword);

		[Get("/products/barcode/{barcode}")]
		Task<WpProduct> GetProductUsingBarcode(string barcode);

		/// <summary>
		/// The fields list in the template names the properties requested for each product.
		/// </summary>
		[Get("/products/all?fields=id,name,description,sku,category_ids,tag_ids,supplier_code,product_groups")]
		Task<IList<ProductSummary>> GetProductSummaries();

		[Get("/product_license_types")]
		Task<IList<ProductLicenseTypeModel>> GetProductLicenseTypes();

		[Post("/product_licenses")]
		Task<ProductLicenseModel> PostProductLicense([Body] ProductLicenseModel productLicense);

		/// <summary>
		/// Updates a licence by posting to its id route. The body comes first in the signature, but
		/// Refit places arguments by attribute, not by position.
		/// </summary>
		[Post("/product_licenses/{productLicenseId}")]
		Task<ProductLicenseModel> UpdateProductLicense([Body] ProductLicenseModel productLicense, int productLicenseId);

		[Delete("/product_licenses/{productLicenseId}")]
		Task<ProductLicenseModel> DeleteProductLicense(int productLicenseId);
	}
}
