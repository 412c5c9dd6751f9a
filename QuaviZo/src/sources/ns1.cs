/*
 * Declares the states of a download and an XML serialization choice enum whose members name the
 * values a choice item can carry; IncludeInSchema = false keeps that enum out of generated XML
 * schemas.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

using QuaviZo.Helper;

namespace QuaviZo.sources;

public enum DownloadStatus
{
    None,
    Downloading,
    Paused,
    Success,
    Failed,
    Canceled
}

[Serializable]
[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType
{
    addMediaObjectbase64,
    back,
    dx,
    dy,
    fontFamilyType,
    isDeleted,
    isback,
    isdx,
    isdy,
    isfontFamilyType,
    isisDeleted,
    ismediaUrl,
    isopacity,
    istx,
    isty,
    istype,
    iszIndex,
    opacity,
    rtfData,
    rtfData1,
    tx,
    ty,
    type,
    uniqueID,
    zIndex
}
