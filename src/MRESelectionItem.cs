/*
 * Plain pair of an integer id and a description text, with no behaviour.
 */
namespace quasaNex
{
    public class MRESelectionItem
    {
        public int Id { get; set; }
        public string Descr { get; set; }
    }
}
