/*
 * Named partner with a link; it displays as its name alone.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public  class Partner
    {
        public string Name { get; set; }
        public string Link { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
