/*
 * Groups attributes into a nested block with an orientation; the copy constructor rebuilds the
 * same structure with new instance storage, recursing into nested groups.
 */
namespace IECConfig.ViewModels
{
	public class IECComplexAttribVM : IECDataViewModel
	{

		public IECComplexAttribVM(string desc, bool isHorizontal = true)
		{
			_desc = desc;
			Orientation = isHorizontal ? "Horizontal" : "Vertical";
		}

		public string Orientation { get; private set; }

		public IECComplexAttribVM(IECComplexAttribVM complexAttribute)
		{
			Desc = complexAttribute.Desc;
			ShowInWindow = complexAttribute.ShowInWindow;
			Orientation = complexAttribute.Orientation;

			foreach (var elem in complexAttribute.Children)
			{
				if (elem is IECAttributeVM)
				{
					// Each copied attribute gets a new tDAI, so writes to the copy do not reach
					// the source attribute's instance data, while DA and the checker are shared.
					Children.Add(new IECAttributeVM(elem.Desc, new tDAI(), (elem as IECAttributeVM).DA, 1, (elem as IECAttributeVM).valChecker));
				}
				else
				{
					Children.Add(new IECComplexAttribVM(elem as IECComplexAttribVM));
				}
			}
		}
	}
}
