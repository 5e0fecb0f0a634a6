/*
 * Maps the Oracle collection type NORTAVIO_ARCHIVE_CONTAINER_IDS to a Guid array. The factory lets
 * the driver create ContainerIds objects and arrays, and ContainerIds converts each Guid to and
 * from its 16-byte form, stored at attribute index 0 of the UDT.
 */
using System;
using System.Linq;
using Archive.DAL.Base;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace Archive.DAL.Native.Oracle;

[OracleCustomTypeMapping("NORTAVIO_ARCHIVE_CONTAINER_IDS")]
class ContainerIdsFactory : IOracleCustomTypeFactory, IOracleArrayTypeFactory
{
	public IOracleCustomType CreateObject()
	{
		return new ContainerIds();
	}

	public Array CreateArray(int numElems)
	{
		return new byte[numElems][];
	}

	public Array CreateStatusArray(int numElems)
	{
		return null;
	}
}

class ContainerIds : INullable, IOracleCustomType
{
	/// <summary>
	/// A ContainerIds instance never reports itself as null to the driver.
	/// </summary>
	public bool IsNull => false;

	[OracleArrayMapping()]
	public Guid[] Value { get; set; }

	public void FromCustomObject(OracleConnection con, object udt)
	{
		byte[][] data = Value?.Select(x => x.ToByteArray()).ToArray();
        
		OracleUdt.SetValue(
			con, 
			udt, 
			0, 
			data);
	}

	public void ToCustomObject(OracleConnection con, object udt)
	{
		var ids = (byte[][])OracleUdt.GetValue(con, udt, 0);
		// Each element must be exactly 16 bytes, because the Guid constructor rejects any other
		// length.
		Value = ids.Select(x => new Guid(x)).ToArray();
	}
}
