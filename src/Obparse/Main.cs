namespace Obparse
{
	// The program's start: the compiler runs from Obparse.g().
	public static class Program
	{
		public static void Main()
		{
			Obparse.g();
		}
	}
}
