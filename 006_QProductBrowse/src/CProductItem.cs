/*
 * Minimal product item that holds a search item, an owner and its own process info. The process
 * info is created in the protected constructor, which the public constructor chains to, so it is
 * never null.
 */
using QProductBrowse.Common;
using QProductBrowse.Interfaces;
using TorviLix;

namespace QProductBrowse
{
	internal class CProductItem: IProductItem
	{
		private CProductSearchItem m_Psi;
		public CProductSearchItem productItem
		{
			get { return m_Psi; }
			set { m_Psi = value; }
		}

		#region Constructor
		public CProductItem(CProductSearchItem pProductSearchItem):this()
		{
			m_Psi = pProductSearchItem;
		}
		#endregion

		private CProductProcessInfo m_processInfo;
		public CProductProcessInfo processInfo
		{
			get
			{
				return m_processInfo;
			}
		}
		private IProductItem m_owner;

		public IProductItem owner
		{
			get { return m_owner; }
			set { m_owner = value; }
		}

		#region IProductItem
		/// <summary>
		/// Takes the other item's search item and copies its process data into the existing process
		/// info; the owner is left unchanged.
		/// </summary>
		public void copyFrom(IProductItem pi)
		{
			m_Psi = pi.productItem;
			m_processInfo.copyProcessFrom(pi.processInfo);
		}
		#endregion

		#region Constructor implementation
		protected CProductItem()
		{
			m_processInfo = new CProductProcessInfo(this, CProcessInfo.empty);
		}
		#endregion
	}
}
