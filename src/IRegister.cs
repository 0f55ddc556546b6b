/*
 * Contract for license checkers with coroutines to check and to clear a license, plus an integer
 * result.
 */
using System.Collections;

public interface IRegister
{
	IEnumerator checkLizense();
	IEnumerator clearLicense();
	int getResult();
}
