// Stand-in for VallaLio.Seed.NLayer.Domain.EntityAutoInc of the maker's framework: the base of every entity, keyed by an auto-increment Id.
namespace VallaLio.Seed.NLayer.Domain
{
    /// <summary>
    /// Base of an entity whose Id the data layer generates.
    /// </summary>
    public abstract class EntityAutoInc
    {
        public int Id { get; set; }
    }
}
