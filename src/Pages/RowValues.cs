/*
 * Row keys: identity fields, an ADMA state header with its rows, then a package counter header
 * with counter rows; values start at zero in declaration order.
 */
namespace EthernetLoggerCLI.Pages;
internal enum RowValues
{
	IP,
	SerialNumber,
	Alias,
	ADMAStateHeader,
	TimeAdjusted,
	TimeSinceInit,
	ADMACounter,
	ADMAHWState,
	GNSSHWState,
	GNSSMode,
	Sats,
	DualSats,
	DAge,
	Standstill,
	KalmanFilterValues,
	PackageCounterHeader,
	ADMAnetDataCounter,
	AddOnBrakingDataCounter,
	DeltaDataCounter,
	DeltaDataCounterTarget1,
	DeltaDataCounterTarget2,
	DeltaDataCounterTarget3,
	DeltaDataCounterTarget4,
	DeltaDataCounterTarget5,
	AddOnLatDevCounter,
	TargetDataCounter,
	GNSSRawDataCounter,
	SRDataCounter,
}
