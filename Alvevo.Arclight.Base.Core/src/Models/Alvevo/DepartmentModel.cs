/*
 * Department read from JSON by its "name" key.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DepartmentModel
    {
        #region Properties
        [JsonProperty("name")]
        public string Name { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Compares Name only, with ordinal string equality; a null argument gives false.
        /// </summary>
        public bool Equals(DepartmentModel department)
        {
            if (department is null)
                return false;

            return Name == department.Name;
        }
        #endregion
    }
}
