/*
 * Describes one exchanger offered for bank wire transfers, with its fee, maximum amount and image
 * reference. ToString fills a localized resource template with all six fields in declaration
 * order.
 */
using System;
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class Exchanger
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal Fee { get; set; }
        public decimal MaxAmount { get; set; }
        public decimal TS { get; set; }
        public string Img { get; set; }

        public override string ToString()
        {
            return String.Format(Strings.Exchanger_Name_Fee_MaxAmount_TS_Img, Id, Name, Fee, MaxAmount, TS, Img);
        }
    }
}
