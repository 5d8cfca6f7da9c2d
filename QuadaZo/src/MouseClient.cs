/*
 * Plain data holders for mouse devices and polling results, whose lowercase property names keep
 * the field names as they stand.
 */
using System;

namespace QuadaZo {
sealed class MouseDescriptor {
public string id{get;set;}
public string name{get;set;}
public string manufacturer{get;set;}
public override string ToString(){
// The manufacturer is shown only when the name doesn't already begin with it, so "Maker" with
// "Maker X1" gives "Maker X1", but with "Pro" gives "Maker · Pro".
return !string.IsNullOrEmpty(manufacturer) && !name.StartsWith(manufacturer,StringComparison.OrdinalIgnoreCase)?manufacturer+" · "+name:name;
}
}

sealed class MousePollingResult {
public MouseDescriptor[] devices{get;set;}
public string selected{get;set;}
public bool ok{get;set;}
public bool onboard{get;set;}
public string token{get;set;}
public string error{get;set;}
public string name{get;set;}
public int[] rates{get;set;}
public int current{get;set;}
}

}
