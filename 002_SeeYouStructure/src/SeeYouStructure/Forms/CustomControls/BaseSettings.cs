/*
 * Changed() raises Change with this object when anyone has subscribed. Member reads a public
 * property by name through reflection, returns target when that value is null, and throws on an
 * unknown name.
 */
using System;

namespace SeeYouStructure
{
	public class BaseSettings : ISettings
	{
		public void Changed()
		{
			this.Change?.Invoke(this);
		}

		public event ChangingHandler Change;
		public virtual void SetDefault()
		{
			throw new NotImplementedException();
		}

		public virtual object Member(string member)
		{
			return this.GetType().GetProperty(member).GetValue(this, null);
		}

		public virtual object Member(string member, object target)
		{
			object value;
			if ((value = this.Member(member)) != null)
			{
				return value;
			}
			return target;
		}
	}
}
