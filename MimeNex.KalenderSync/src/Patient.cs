/*
 * Holds one patient's identity and contact data as a read-only record: the constructor sets every
 * property, and the private setters keep the values fixed afterwards.
 */
using System;


namespace MimeNex.KalenderSync
{

class Patient
{
	public Patient(int id, string title, string firstName, string lastName, DateTime? birthDate, string telephone, string telephone2, string mobile, string mail, string number)
	{
		Id = id;
		Title = title;
		FirstName = firstName;
		LastName = lastName;
		BirthDate = birthDate;
		Telephone = telephone;
		Telephone2 = telephone2;
		Mobile = mobile;
		Mail = mail;
		Number = number;
	}

	public int Id { get; private set; }
	public string Title { get; private set; }
	public string FirstName { get; private set; }
	public string LastName { get; private set; }
	/// <summary>
	/// Nullable, so a patient may have no birth date.
	/// </summary>
	public DateTime? BirthDate { get; private set; }
	public string Telephone { get; private set; }
	public string Telephone2 { get; private set; }
	public string Mobile { get; private set; }
	public string Mail { get; private set; }
	public string Number { get; private set; }
}

} // namespace
