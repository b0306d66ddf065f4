/*
 * Declares storage for device report records and their top position.
 */
using Solvario;
using Level;

namespace Level
{
public interface IReportStore
	{
	uint GetReportTop(uint devid);
	void StoreRecords(uint devid, uint offset, uint size, System.Collections.Generic.IEnumerable<Record> recs);
	}
}
