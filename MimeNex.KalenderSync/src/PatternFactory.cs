/*
 * Supplies default text templates for summary, location and description, with brace placeholders
 * to be replaced elsewhere. Only the description depends on the interface type; the summary and
 * the empty location pattern are the same for every type.
 */
namespace MimeNex.KalenderSync
{

class PatternFactory
{

	public string GetDefaultSummaryPattern(InterfaceType interfaceType)
	{
		return "{PATIENT_NACHNAME}, {PATIENT_VORNAME}";
	}

	public string GetDefaultLocationPattern(InterfaceType interfaceType)
	{
		return "";
	}

	public string GetDefaultDescriptionPattern(InterfaceType interfaceType)
	{
		if (interfaceType == InterfaceType.TerminlandCalDav) {
			return "Geburtsdatum: {PATIENT_GEBURTSDATUM}\r\nAuswahl: {LEER}, {LEER}, {KURZBESCHREIBUNG}";
		} else {
			return "Bezeichnung: {KURZBESCHREIBUNG}\r\nGeburtsdatum: {PATIENT_GEBURTSDATUM}\r\nTelefon: {PATIENT_TELEFON}\r\nTelefon2: {PATIENT_TELEFON2}\r\nMobil: {PATIENT_MOBIL}\r\nE-Mail: {PATIENT_MAIL}";
		}
	}
}

} // namespace
