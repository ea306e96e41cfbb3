// Stand-in for VallaLio.Seed.NLayer.Data.IDataContext of the maker's framework.
namespace VallaLio.Seed.NLayer.Data
{
    /// <summary>
    /// A unit of work: gives a view over each entity set and saves what changed.
    /// </summary>
    public interface IDataContext
    {
        IDataView<T, K> GetView<T, K>() where T : class;

        /// <param name="validate">Whether to validate the entities first; every caller passes false, and the stand-in never does.</param>
        void ApplyChanges(bool validate);
    }
}
