/*
 * Pairs a numeric base path with its description text.
 */
namespace EmberPlusView.Model
{
	public sealed class Label
	{
		public Label(int[] basePath, string description)
		{
			BasePath = basePath;
			Description = description;
		}

		public int[] BasePath { get; }

		public string Description { get; }
	}
}
