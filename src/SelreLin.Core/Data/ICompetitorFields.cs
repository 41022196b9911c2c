/*
 * Declares a competitor's name fields, FISCode and the Meas values with their time, comment and
 * MeasuredBy; numbers and the time are nullable.
 */
using System;

namespace SelreLin.Core.Data;

public interface ICompetitorFields
{
    /// <summary>
    /// The only read-only member, so implementers decide how Fullname is produced.
    /// </summary>
    string Fullname { get; }
    string Firstname { get; set; }
    string Lastname { get; set; }
    string FisFirstname { get; set; }
    string FisLastname { get; set; }
    int? FISCode { get; set; }
    decimal? MeasHeight { get; set; }
    decimal? MeasCrotch { get; set; }
    decimal? MeasArm { get; set; }
    decimal? MeasNeck { get; set; }
    decimal? MeasFoot { get; set; }
    decimal? MeasSkis { get; set; }
    DateTime? MeasTime { get; set; }
    string MeasComment { get; set; }
    string MeasuredBy { get; set; }
}
