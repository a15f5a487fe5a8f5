/*
 * Wraps one catalogue product, either a family or a single size, loads its properties from the
 * product searcher, and exposes its diagrams, sound graphs and operating points per process. When
 * built for a size, it also creates a family-level item as its owner, and the size list is read
 * from that owner. The diagram methods have the product render a PNG into a MemoryStream and turn
 * it into an Image. The operating point methods map a click or a flow value to real values, keep
 * the pressure inside the product's limits, apply any adjustment, compute total sound and store
 * the point in the shared process info. The fan subclass does the same for air handling units by
 * mapping each process to a system type.
 */
using System;
using System.Drawing;
using System.IO;
using TorviLix;
using QProductBrowse;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;


namespace QProductProperties
{
	internal class CProductPropertiesItem : CPropertyProduct, IProductPropertiesItem
	{
		/// <summary>
		/// Built lazily by sizeItems for family items only and replaced by copyFrom; it stays null
		/// for a size item.
		/// </summary>
		private System.Collections.Generic.List<CPropertySizeListItem> m_sizeItems;

		private CProductProcessInfo m_prInfo;

		#region Constructor

		/// <summary>
		/// m_prInfo is created before init runs, so init can copy these process values into the
		/// family owner it builds.
		/// </summary>
		public CProductPropertiesItem(partClassId pcId, string familyId, string sizeId, CConnectionSize conSize, CProcessInfo prInfo)
		{
			m_prInfo = new CProductProcessInfo(this, prInfo);
			init(pcId, familyId, sizeId, conSize);
		}

		public CProductPropertiesItem(partClassId pcId, string familyId, string sizeId, CConnectionSize conSize)
		{
			// init runs while m_prInfo is still null, so the family owner created inside init gets
			// no process copy from this constructor.
			init(pcId, familyId, sizeId, conSize);
			m_prInfo = new CProductProcessInfo(this);
		}

		#endregion

		#region Attributes

		#region IProductItem
		private CProductSearchItem m_productItem;

		public CProductSearchItem productItem
		{
			get { return m_productItem; }
			set { m_productItem = value; }
		}
		/// <summary>
		/// For a size item this is the family item built in init; it stays null for a family item.
		/// </summary>
		private IProductItem m_owner;

		public IProductItem owner
		{
			get { return m_owner; }
			set { m_owner = value; }
		}

		public CProductProcessInfo processInfo
		{
			get
			{
				return m_prInfo;
			}
		}
		#endregion

		/// <summary>
		/// Asks the searcher for both tool flags in one call and returns only the web-link flag, or
		/// false when the query fails.
		/// </summary>
		public bool hasWebLink
		{
			get
			{
				var psi = productItem;
				var hasWebLink=false;
				var hasDesignSnw = false;
				if( CProductSearchManager.instance.productSearcher.checkAdditionalToolAvailable(ref psi,ref hasWebLink,ref hasDesignSnw) )
					return hasWebLink;
				return false;
			}
		}

		public bool hasDesignSoftware
		{
			get
			{
				var psi = productItem;
				var hasWebLink = false;
				var hasDesignSnw = false;
				if (CProductSearchManager.instance.productSearcher.checkAdditionalToolAvailable(ref psi, ref hasWebLink, ref hasDesignSnw))
					return hasDesignSnw;
				return false;
			}
		}

		/// <summary>
		/// True when the inherited property list holds at least one entry, which fetchProperties
		/// fills through addProperties.
		/// </summary>
		public bool hasProperties
		{
			get { return m_props.Count > 0; }
		}

		/// <summary>
		/// A size item reads its family owner's list, and a family reads its own. Any other case
		/// gets a new empty list, so callers never receive null. The cast assumes the owner is a
		/// CProductPropertiesItem.
		/// </summary>
		public System.Collections.Generic.List<CPropertySizeListItem> sizes
		{
			get
			{
				System.Collections.Generic.List<CPropertySizeListItem> cs = null;
				if (owner != null)
					cs = ((CProductPropertiesItem)owner).sizeItems;
				else if (productItem.isProductFamily())
					cs = sizeItems;
				if (cs == null)
					cs = new System.Collections.Generic.List<CPropertySizeListItem>();
				return cs;
			}
		}

		/// <summary>
		/// Builds the list once, on first access, and only for a family; a size item gets null
		/// here, which sizes turns into an empty list.
		/// </summary>
		private System.Collections.Generic.List<CPropertySizeListItem> sizeItems
		{
			get
			{
				if (m_sizeItems == null && productItem.isProductFamily())
					m_sizeItems = createSizeListItems(productItem);
				return m_sizeItems;
			}
		}

		#endregion

		#region IProductItem
		/// <summary>
		/// Shares the other item's owner and search item and copies its size list into a new list
		/// whose entries are the same objects; a size item has none, and its sizes come from the
		/// shared owner. Process info is not copied.
		/// </summary>
		public void copyFrom(IProductItem pi)
		{
			owner = pi.owner;
			productItem = pi.productItem;
			if (pi is CProductPropertiesItem)
			{
				var propsPi = pi as CProductPropertiesItem;
				m_sizeItems = null;
				if (propsPi.sizeItems != null)
				{
					m_sizeItems = new System.Collections.Generic.List<CPropertySizeListItem>();
					m_sizeItems.AddRange(propsPi.sizeItems);
				}
			}
		}

		/// <summary>
		/// Flow products answer per process. For an AHU only extract and supply air are checked
		/// against its sound data; every other case returns false.
		/// </summary>
		public virtual bool hasSoundData(processId process)
		{
			if (CProductItemUtils.isFlowProductItem(productItem))
				return processInfo.flowProduct.hasSoundData(process);
			if (processInfo.ahuProduct != null)
			{
				if ((process == processId.EXTRACT_AIR && processInfo.ahuProduct.hasExtractAirSoundData()) ||
					(process == processId.SUPPLY_AIR && processInfo.ahuProduct.hasSupplyAirSoundData()))
					return true;
			}
			return false;
		}

		#endregion

		#region Process Related Common Methods

		/// <summary>
		/// Chooses the renderer by product kind. A successful render also fills diagram with the
		/// pixel-to-value mapping that setOperationPoint relies on. Unsupported kinds return false
		/// with an empty diagram.
		/// </summary>
		public virtual bool getTechDiagram(processId process, out CDiagram diagram, out Image diagramPng, Size diagramSize)
		{
			diagramPng = null;
			diagram = new CDiagram();
			var flProd = processInfo.flowProduct;
			MemoryStream diagramPngStrm;
			if (CProductItemUtils.isFlowProductItem(productItem))
			{
				// The UNKNOWN process is rejected only for flow products; pumps and radiators
				// ignore the process.
				if (process == processId.UNKNOWN)
					return false;		// shouldn't happen here

				diagramPngStrm = new MemoryStream();
				if (flProd.drawTechDiagramPng(ref diagram, ref diagramPngStrm, process, (short)diagramSize.Width, (short)diagramSize.Height))
				{
					using (Image png = Image.FromStream(diagramPngStrm))
						diagramPng = new Bitmap(png);
					diagramPngStrm.Close();
					return true;
				}
			}
			else if (CProductItemUtils.isPumpProductItem(productItem))
			{
				var pumpProd = processInfo.pumpProduct;
				diagram = new CDiagram();
				diagramPngStrm = new MemoryStream();
				if (pumpProd.drawTechDiagramPng(ref diagram, ref diagramPngStrm, (short)diagramSize.Width, (short)diagramSize.Height))
				{
					using (Image png = Image.FromStream(diagramPngStrm))
						diagramPng = new Bitmap(png);
					diagramPngStrm.Close();
					return true;
				}
			}
			else if (CProductItemUtils.isRadiatorProductItem(productItem))
			{
				var radProd = processInfo.radiatorProduct;
				diagram = new CDiagram();
				diagramPngStrm = new MemoryStream();
				if (radProd.drawPowerDiagramPng(ref diagram, ref diagramPngStrm, 30f, 50f, (short)diagramSize.Width, (short)diagramSize.Height))
				{
					using (Image png = Image.FromStream(diagramPngStrm))
						diagramPng = new Bitmap(png);
					diagramPngStrm.Close();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The base class draws sound spectra only for flow products; the fan override covers AHUs.
		/// </summary>
		public virtual bool getSoundGraph(processId process, out Image soundPng, Size soundSize)
		{
			soundPng = null;
			if (process == processId.UNKNOWN)
				return false;		// shouldn't happen here

			if (CProductItemUtils.isFlowProductItem(productItem))
			{
				var flProd = processInfo.flowProduct;
				var soundPngStrm = new MemoryStream();
				if (flProd.drawSoundSpectrumPng(ref soundPngStrm, process, 0xff, 0, 0, (short)soundSize.Width, (short)soundSize.Height))
				{
					using (Image png = Image.FromStream(soundPngStrm))
						soundPng = new Bitmap(png);
					soundPngStrm.Close();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns a click on the tech diagram into a stored operating point. Flow products get
		/// pressure clamping, adjustment and total sound; pumps get the matching point on the pump
		/// curve.
		/// </summary>
		public virtual void setOperationPoint(processId process, int x, int y, Size diagramSize, float? adjustment = null)
		{
			CDiagram diag;
			Image diagPng;
			// The diagram is rendered again at the given size so its pixel mapping matches the
			// image the user clicked; a different size would map the click to the wrong values.
			if (!getTechDiagram(process, out diag, out diagPng, diagramSize))
				return;
			diagPng.Dispose();
			if (!diag.isPixelInsideDiagram(x, y))
			{
				return;
			}

			// The x axis gives flow, or velocity for velocity-based models, and the y axis gives
			// pressure, both in presentation units.
			float qv = diag.xPixelToReal(x);
			float dp = diag.yPixelToReal(y);

			if (CProductItemUtils.isFlowProductItem(productItem))
			{
				var flProd = processInfo.flowProduct;
				if( flProd != null )
				{
					// validate here if inside range..
					// flow range is ok by diagram coords - check dp is ok
					float dpmn, dpmx;
					dpmn=dpmx=0;
					// The pressure is clamped only when limits exist at this flow. For example,
					// with limits 50 and 200, a click at 250 stores 200 and a click at 30 stores
					// 50.
					if( flProd.getDpTotLimits(process, qv, ref dpmn,ref dpmx) )
					{
						if( dp < dpmn )
							dp = dpmn;
						else if( dp > dpmx)
							dp = dpmx;
					}

					// A caller-supplied adjustment wins; otherwise one is looked up from the
					// clicked point. The pressure is then replaced by the pressure at that
					// adjustment, so the point lands on the adjustment curve. Without adjustment
					// support, adj stays as given, or 0.
					var adj = adjustment.HasValue ?
						adjustment.Value : 0;
					if( flProd.hasAdjustment(process) )
					{
						if(adjustment.HasValue || flProd.getAdjPos(process, qv,dp, ref adj,true) )
						{
							float dpat=0;
							if( flProd.getDpTotAtAdjPos(process,qv,adj,ref dpat) )
								dp = dpat;
						}
					}
					// This conversion must happen before the sound lookup and storage, because
					// both use flow and not velocity.
					if( flProd.isVelocityBasedModelled(process) )
					{
						// qv is representin velocity, so convert in here...
						qv = COperationPoint.velocityToFlow(qv, processInfo.connectionSize);
					}
					// get the total sound after the dp has been validated and the adjustment was found
					float soundTot = 0;
					// The 8-band spectrum is reduced to one LpA value; soundTot stays 0 when there
					// is no sound data or the lookup fails.
					if( flProd.hasSoundData(process) )
					{
						float[] sndspc = new float[8];
						if( flProd.getSoundPower(process,qv,dp,ref sndspc))
						{
							soundTot = flProd.LpA(ref sndspc);
						}
					}

					// convert into the right presentation unit

					qv = flProd.qvFromPresentationUnit(process, qv);
					dp = flProd.dpFromPresentationUnit(process, dp);
					// The point is stored first and then fetched back by process to set its total
					// sound, because addOperationPoint takes no sound argument.
					processInfo.processInfo.addOperationPoint(process, qv, dp, adj, processInfo.connectionSize);
					processInfo.processInfo.operationPointByProcess(process).totalSound = soundTot;
				}
			}
			else if (CProductItemUtils.isPumpProductItem(productItem))
			{
				// Clicks at or near zero flow or pressure are ignored. The curve point found for
				// the click is stored in processInfo, from which pumpProduct applies it.
				if (qv > 0.0001f && dp > 0.0001f)
				{
					var pumpProd = processInfo.pumpProduct;
					float qvCurve = 0;
					float dpCurve = 0;
					if (pumpProd != null && pumpProd.findCurvePointForNetwork(qv, dp, ref qvCurve, ref dpCurve))
					{
						qvCurve = pumpProd.qvFromPresentationUnit(qvCurve);
						dpCurve = pumpProd.dpFromPresentationUnit(dpCurve);
						processInfo.processInfo.addOperationPoint(process, qvCurve, dpCurve, 0, processInfo.connectionSize);
					}
				}
			}
		}

		/// <summary>
		/// Needs an existing operating point for the process and returns silently if there is none.
		/// It changes the flow in l/s, refits the pressure into the valid range, reapplies
		/// adjustment and sound, and stores the point again.
		/// </summary>
		public virtual void setAdjustedOperationPoint(processId process, float qv_ls, float? adjustment = null)
		{
			COperationPoint op=null;
			if (!getOperationPoint(process, out op))
				return;

			op.setQv(qv_ls, processInfo.connectionSize);
			if (CProductItemUtils.isFlowProductItem(productItem))
			{
				var flProd = processInfo.flowProduct;
				if( flProd != null )
				{
					// The limit lookups work in presentation units, or in velocity for
					// velocity-based models.
					float qv = flProd.qvToPresentationUnit(op.processId,op.qv_ls);
					if( flProd.isVelocityBasedModelled(op.processId) )
						qv = op.v_ms;						
					float dpmin=0;
					float dpmax=0;
					bool hasDpL=false;
					// When this lookup fails, the diagram's pressure range is used as the limits
					// instead.
					if( flProd.getDpDgrLimits(op.processId, qv, ref dpmin, ref dpmax) )
					{
						dpmin = flProd.dpFromPresentationUnit(op.processId,dpmin);
						dpmax = flProd.dpFromPresentationUnit(op.processId,dpmax);
						hasDpL = true;
					}
					// is within the diagram range
					float qvmnact,qvmxact,dpmnact,dpmxact;
					qvmnact=qvmxact=dpmnact=dpmxact=0;
					flProd.getDiagramRange(op.processId,ref qvmnact,ref qvmxact, ref dpmnact,ref dpmxact);
					qvmnact = flProd.qvFromPresentationUnit(op.processId,qvmnact);
					qvmxact = flProd.qvFromPresentationUnit(op.processId,qvmxact);
					dpmnact = flProd.dpFromPresentationUnit(op.processId,dpmnact);
					dpmxact = flProd.dpFromPresentationUnit(op.processId,dpmxact);
					if( !hasDpL )
					{
						dpmin = dpmnact;dpmax=dpmxact;
					}
					// Inside the diagram's flow range the limits narrow to their overlap with the
					// diagram's pressure range. For example, limits of 20 to 300 and a diagram
					// range of 0 to 250 give 20 to 250.
					bool inRange= op.isInFlowRange(qvmnact,qvmxact);
					if( inRange )
					{
						if( dpmnact > dpmin )
							dpmin=dpmnact;
						if( dpmxact < dpmax )
							dpmax=dpmxact;
					}
					// A pressure outside the limits moves to their midpoint when the flow is in
					// range, for example 20 to 250 gives 135; otherwise it moves to the minimum.
					if( !op.isInDpRange(dpmin,dpmax) )
					{
						if( inRange )
							op.dpTot_pa = dpmin+(dpmax-dpmin)/2;
						else
							op.dpTot_pa = dpmin;					
					}
					// get effective adjustment...retrieve
					if( flProd.hasAdjustment(op.processId) )
					{
						var dpin = flProd.dpToPresentationUnit(op.processId,op.dpTot_pa);
						var adj = adjustment.HasValue ? adjustment.Value : 0.0f;
						// When no adjustment is given and none fits the point, the stored
						// adjustment is reset to 0 so a stale value does not remain.
						if( adjustment.HasValue ||
							flProd.getAdjPos(op.processId, qv, dpin, ref adj, true) )
						{
							if( flProd.getDpTotAtAdjPos(op.processId, qv, adj, ref dpin) )
								op.dpTot_pa = flProd.dpFromPresentationUnit(op.processId, dpin);
							op.adjustment = adj;
						}
						else
							op.adjustment = 0; // remove previous...
					}

					// calculate total sound before adding to the operating point
					float[] sndspc = new float[8];



					// If this lookup fails, op.totalSound keeps its previous value.
					if( flProd.getSoundPower(op.processId, op.qv_ls, op.dpTot_pa, ref sndspc) )
					{
						op.totalSound = flProd.LpA(ref sndspc);
					}
				}
			}

			// Reached for every product kind; for non-flow products only the flow has changed.
			processInfo.processInfo.addOperationPoint(op);
		}

		/// <summary>
		/// Returns the point stored for the process, or false with op set to null.
		/// </summary>
		public virtual bool getOperationPoint(processId process, out COperationPoint op)
		{
			op = null;
			if (processInfo.processInfo.hasOperationPoint(process))
			{
				op = processInfo.processInfo[process];
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Wraps a size search item as a list entry and copies the owner's process values into it,
		/// so each size starts with the same operating points as the item that created it.
		/// </summary>
		public static CPropertySizeListItem createProductPropertiesListItem(
			IProductPropertiesItem owner,
			CProductSearchItem listPsi)
		{
			CSizeListItem si = new CSizeListItem(listPsi);
			var spi = new CPropertySizeListItem(si);
			spi.processInfo.copyProcessFrom(owner.processInfo);
			return spi;
		}
		#region Constructor implementation

		/// <summary>
		/// Used for the family owner of a size item. Properties are fetched at once, and the size
		/// list is built only when first read.
		/// </summary>
		protected CProductPropertiesItem(CProductSearchItem psiFamily)
		{
			m_prInfo = new CProductProcessInfo(this, CProcessInfo.empty);
			productItem = psiFamily;
			fetchProperties();
		}

		/// <summary>
		/// An empty size id selects the family. Otherwise the size is loaded and its family becomes
		/// the owner; if that family lookup fails, owner stays null and sizes returns an empty
		/// list.
		/// </summary>
		private void init(partClassId pcId, string familyId, string sizeId, CConnectionSize conSize)
		{
			CProductSearchItem psi;
			if (string.IsNullOrEmpty(sizeId))
			{
				psi = createFamily(pcId, familyId);
				if (psi != null)
				{
					productItem = psi;
					fetchProperties();
				}
			}
			else
			{
				psi = createSize(pcId, sizeId, familyId, conSize );
				if (psi != null)
				{
					productItem = psi;
					fetchProperties();
					psi = createFamily(productItem);
					if (psi != null)
					{
						var pf = new CProductPropertiesItem(psi);
						owner = pf;
						if (m_prInfo != null)
							pf.processInfo.copyProcessFrom(m_prInfo);
					}
				}
			}
			// Thrown only when the first lookup fails; the constructors rely on productItem being
			// set afterwards.
			if (productItem == null)
				throw new InvalidOperationException("Unable to get CProductSearchItem object");
		}
		
		/// <summary>
		/// Returns null when the searcher rejects the size node. A connection size, when given, is
		/// passed to the searcher as well.
		/// </summary>
		private CProductSearchItem createSize(partClassId pcId, string sizeId, string familyId, CConnectionSize conSize)
		{
			var psi = new CProductSearchItem();
			psi.initSizeItem(pcId, familyId, sizeId);
			bool rslt;
			if( conSize == null )
				rslt = CProductSearchManager.instance.productSearcher.checkSizeNode(ref psi);
			else
				rslt = CProductSearchManager.instance.productSearcher.checkSizeNode(ref psi,ref conSize);
			if (rslt)
				return psi;
			return null;
		}

		private CProductSearchItem createFamily(CProductSearchItem psiSize)
		{
			var psiFamily = new CProductSearchItem();
			var result = CProductSearchManager.instance.productSearcher.getFamilyNodeOf(ref psiSize, ref psiFamily);
			if (result)
				return psiFamily;
			return null;
		}

		private CProductSearchItem createFamily(partClassId pcId, string familyId)
		{
			var psiFamily = new CProductSearchItem();
			psiFamily.initFamilyItem(pcId, familyId);
			var result = CProductSearchManager.instance.productSearcher.checkFamilyNode(ref psiFamily);
			if (result)
				return psiFamily;
			return null;
		}

		/// <summary>
		/// Each size entry copies this item's process values at the moment the list is built; later
		/// changes are not copied. The list is empty when the size lookup fails.
		/// </summary>
		private System.Collections.Generic.List<CPropertySizeListItem> createSizeListItems(CProductSearchItem psiFamily)
		{
			var sl = new System.Collections.Generic.List<CPropertySizeListItem>();
			var psis = new CProductSearchItem[]{};
			if (CProductSearchManager.instance.productSearcher.getSizeNodesOf(ref psiFamily, ref psis))
			{
				foreach (CProductSearchItem psi in psis)
				{
					CPropertySizeListItem spi = createProductPropertiesListItem(this, psi);
					sl.Add(spi);
				}
			}
			return sl;
		}

		
		/// <summary>
		/// Adds nothing when the searcher call fails, so hasProperties stays false.
		/// </summary>
		private void fetchProperties()
		{
			var psi = productItem;
			var srvProps = new CPropertyItem[]{};
			if (CProductSearchManager.instance.productSearcher.getProductPropertiesInfo(ref psi, ref srvProps))
			{
				var pl = new System.Collections.Generic.List<CPropertyItem>(srvProps);
				addProperties(pl);
			}
		}

		#endregion

	}

	/// <summary>
	/// AHU variant: every diagram, sound and operating point call goes through the AHU product,
	/// keyed by a system type derived from the process.
	/// </summary>
	internal class CProductPropertiesFanItem : CProductPropertiesItem
	{
		public CProductPropertiesFanItem(partClassId pcId, string familyId, string sizeId, CConnectionSize conSize, CProcessInfo prInfo)
			: base(pcId, familyId, sizeId, conSize, prInfo)
		{

		}

		public CProductPropertiesFanItem(partClassId pcId, string familyId, string sizeId, CConnectionSize conSize)
			: base(pcId, familyId, sizeId, conSize)
		{

		}

		public override bool getTechDiagram(processId process, out CDiagram diagram, out Image diagramPng, Size diagramSize)
		{
			diagram = null;
			diagramPng = null;
			// Supply air maps to the supply system and extract air to the extract system; any
			// other process uses the combined supply and extract system.
			var systemType = systemTypeId.SUPPLY_AND_EXTRACT_SYSTEM;
			if (process == processId.UNKNOWN)
				return false;		// shouldn't happen here
			if (process == processId.SUPPLY_AIR)
				systemType = systemTypeId.SUPPLY_SYSTEM;
			else if (process == processId.EXTRACT_AIR)
				systemType = systemTypeId.EXTRACT_SYSTEM;
			diagram = new CDiagram();
			// Any product that is not an AHU returns false with an empty diagram; the base
			// renderers are not used.
			if (CProductItemUtils.isAHUProductItem(productItem))
			{
				var flAHU = processInfo.ahuProduct;
				var diagramPngStrm = new MemoryStream();
				if (flAHU.drawTechDiagramPng(ref diagram, ref diagramPngStrm, systemType, (short)diagramSize.Width, (short)diagramSize.Height))
				{
					using (Image png = Image.FromStream(diagramPngStrm))
						diagramPng = new Bitmap(png);
					diagramPngStrm.Close();
					return true;
				}
			}
			return false;
		}

		public override bool getSoundGraph(processId process, out Image soundPng, Size soundSize)
		{
			soundPng = null;
			var systemType = systemTypeId.SUPPLY_AND_EXTRACT_SYSTEM;
			if (process == processId.UNKNOWN)
				return false;		// shouldn't happen here
			if (process == processId.SUPPLY_AIR)
				systemType = systemTypeId.SUPPLY_SYSTEM;
			else if (process == processId.EXTRACT_AIR)
				systemType = systemTypeId.EXTRACT_SYSTEM;

			if (CProductItemUtils.isAHUProductItem(productItem))
			{
				var flAHU = processInfo.ahuProduct;
				var soundPngStrm = new MemoryStream();
				if (flAHU.drawSoundSpectrumPng(ref soundPngStrm, systemType, 0xff, 0, 0, (short)soundSize.Width, (short)soundSize.Height))
				{
					using (Image png = Image.FromStream(soundPngStrm))
						soundPng = new Bitmap(png);
					soundPngStrm.Close();
					return true;
				}
			}
			return false;

		}



		/// <summary>
		/// The pressure is clamped to the stepless limits only. No adjustment or sound is computed,
		/// and the point is stored with adjustment 0.
		/// </summary>
		public override void setOperationPoint(processId process, int x, int y, Size diagramSize, float? adjustment = null)
		{
			CDiagram diag;
			Image diagPng;
			if (!getTechDiagram(process, out diag, out diagPng, diagramSize))
				return;
			diagPng.Dispose();
			if (!diag.isPixelInsideDiagram(x, y))
			{
				return;
			}


			float qv_ls = diag.xPixelToReal(x);
			float dp_pa = diag.yPixelToReal(y);
			if (CProductItemUtils.isAHUProductItem(productItem))
			{
				var systemType = systemTypeId.SUPPLY_AND_EXTRACT_SYSTEM;
				if (process == processId.SUPPLY_AIR)
					systemType = systemTypeId.SUPPLY_SYSTEM;
				else if (process == processId.EXTRACT_AIR)
					systemType = systemTypeId.EXTRACT_SYSTEM;

				var flProd = processInfo.ahuProduct;
				if (flProd != null)
				{
					// avoid working below min and max pressure loss..
					{
						float dpmn, dpmx;
						dpmn = dpmx = 0;
						flProd.getDpTotLimitsStepless(systemType, qv_ls, ref dpmn, ref dpmx);
						if (dp_pa < dpmn)
							dp_pa = dpmn;
						else if (dp_pa > dpmx)
							dp_pa = dpmx;
					}
					
					// no dimension sound or any effects of adjustment at this stage for the AHU case.


					// convert into the right presentation unit
					qv_ls = flProd.qvFromPresentationUnit(qv_ls);
					dp_pa = flProd.dpFromPresentationUnit(dp_pa);
					processInfo.processInfo.addOperationPoint(process, qv_ls, dp_pa, 0, processInfo.connectionSize);
				}
			}
		}

		public override bool getOperationPoint(processId process, out COperationPoint op)
		{
			op = null;
			if (processInfo.processInfo.hasOperationPoint(process))
			{
				op = processInfo.processInfo[process];
				return true;
			}
			return false;
		}
	}
}
