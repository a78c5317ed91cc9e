/*
 * Shared base for GET requests. Gate number and gate type are marked required for validation,
 * region number and type are optional, and the endpoint base URI is kept out of the request
 * parameters.
 */
using VelraTro.Model;
using VelraTro.Security.Model;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    public abstract class GetBaseRequest : RequestBase, IRequest
    {
        [NotParameter]
        public override Uri EndPointBaseUri { get; set; }

        [DisplayName(@"闸机编号"), Required(ErrorMessage = @"{0}不能为空")]
        public string GateNo { get; set; }

        [DisplayName(@"闸机类型"), Required(ErrorMessage = @"{0}不能为空")]
        public int GateType { get; set; }

        [DisplayName(@"工地区域编号")]
        public string RegionNo { get; set; }

        [DisplayName(@"工地区域类型")]
        public int RegionType { get; set; }
    }
}
