/*
 * Negotiates TWAIN capabilities for one data source and passes its acquisition events on to a
 * registered callback. Every capability getter and setter works through shared state.
 * SelectCapability picks the capability, SetCapType picks a single-value container for writes, and
 * CapValue carries the number to and from CapGet, CapGetCurrent or CapSet. Calls must therefore
 * run in that order and must not interleave. Region, string and double helpers edit local lists
 * and choose their mode from Container.ConType. Delivered bitmaps go to the callback together with
 * an XML report built from CurrentImageInfo, CurrentImageLayout and the barcode records.
 */
using System;
using Dynamsoft.TWAIN.Enums;
using Dynamsoft.TWAIN.Interface;
using System.Drawing;
using K;

namespace App.Scanning
{ 
	partial class ScanSettings : IScannerOperations
	{
        /// <summary>
        /// Nothing is set up here. AcquireCallback stays null until SetCallback is called, so every
        /// notifier below does nothing until then.
        /// </summary>
        public ScanSettings(){}
        #region 1. Common Functions of Data Sources
        /// <summary>
        /// Every capability accessor follows one order: SelectCapability(capability) selects the capability, then
        /// CapGetCurrent() or CapGet() reads it into CapValue. On any false step the ref value is left unchanged and
        /// false is returned.
        /// </summary>
        public bool GetTransferCount(ref short value)
        {
            // This getter reads with CapGetCurrent, while the boolean getters further down read
            // with CapGet.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_XFERCOUNT))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                // The cast to short drops any fraction held in CapValue, so 3.0 becomes 3.
                value = (short)this.CapValue;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Setters select the capability, then ask for a single-value container, then put the value
        /// in CapValue before CapSet() sends it. Changing CapValue before the two selections would send nothing
        /// useful.
        /// </summary>
        public bool SetTransferCount(short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_XFERCOUNT))
            {
                return false;
            }
            if (!this.SetCapType(TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            // A short widens into CapValue without loss, so every value in the short range,
            // including -1, is sent as given.
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetIndicators(ref bool value)
		{
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_INDICATORS))
            {
                return false;
            }
			// Boolean getters read with CapGet rather than CapGetCurrent and reduce the result to
			// true or false.
			if(this.CapGet())
			{
                // Any non-zero value counts as true, so a source reporting 2 or -1 gives true and
                // only 0 gives false.
                if (this.CapValue != 0)
				{
					value = true;
				}
				else
				{
					value = false;
				}
				return true;
			}
			return false;
		}
        public bool SetIndicators(bool value)
		{
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_INDICATORS))
            {
                return false;
            }
            if (!this.SetCapType(TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
			// The flag is sent as 1 or 0. Those are the only two values this setter can produce,
			// and they match the non-zero test the getters use.
			if(value)
			{
                this.CapValue = 1;
			}
			else
			{
                this.CapValue = 0;
			}
            return this.CapSet();
		}
        public bool GetXResolution(ref float value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_XRESOLUTION))
            {
                return false;
            }
            // Only the X axis is read here. There is no Y resolution getter in this group, so a
            // source holding different X and Y values reports only X.
            if (this.CapGetCurrent())
            {
                // The cast keeps fractions that fit a float, so 299.5 dpi comes back as 299.5
                // rather than being rounded.
                value = (float)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetResolution(float value)
        {
            // X is negotiated first and then Y. Both get the same value, so the method always asks
            // for a square resolution, for example 300 by 300.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_XRESOLUTION))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.CapValue = value;
            // If X is accepted but a later Y step fails, X keeps its new value and the method
            // still returns false. A false result therefore does not mean nothing changed.
            if (!this.CapSet())
            {
                return false;
            }
            // The Y pass repeats the whole select, type, assign and send sequence. The one
            // CapValue assignment above was consumed by the X CapSet.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_YRESOLUTION))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetSupportedSizes(ref short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_SUPPORTEDSIZES))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                // The supported-size code comes back as a raw short. Callers have to match it
                // against the size codes the source uses.
                value = (short)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetSupportedSizes(short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_SUPPORTEDSIZES))
            {
                return false;
            }
            if (!this.SetCapType(TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            // The size code is sent as given, with no check here that the source supports it.
            // Acceptance is decided entirely by CapSet.
            this.CapValue = value;
            return this.CapSet();
        }
		public bool FeedPage()
		{
            // This is an action rather than a setting. Sending 1 to the feed capability is the
            // whole request, and nothing is read back afterwards.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDPAGE))
			{
				return false;
			}
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            // The value 1 is fixed. The method takes no argument, so every call asks for one feed.
            this.CapValue = 1;
			return this.CapSet();
		}
		public bool RewindPage()
		{
            // Works like FeedPage on the rewind capability. The result is only what CapSet
            // reports.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_REWINDPAGE))
			{
				return false;
			}
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.CapValue = 1;
			return this.CapSet();
		}
        public bool GetUiControllable(ref bool value)
		{
            // This is read-only, and no matching setter exists in this group. A true result says
            // whether the source's own interface can be controlled.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_UICONTROLLABLE))
			{
				return false;
			}
			if(this.CapGet())
			{
                if (this.CapValue != 0)
				{
					value = true;
				}
				else
				{
					value = false;
				}
				return true;
			}
			return false;
		}
        public bool GetDeviceOnline(ref bool value)
		{
            // This is read-only and uses the same non-zero test as the other boolean getters. A
            // failed read leaves the caller's flag unchanged.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DEVICEONLINE))
			{
				return false;
			}
			if(this.CapGet())
			{
                if (this.CapValue != 0)
				{
					value = true;
				}
				else
				{
					value = false;
				}
				return true;
			}
			return false;
        }
        public bool GetAutoScan(ref bool value)
        {
            // Reads with CapGet like the other flags. It pairs with SetAutoScan below.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOSCAN))
            {
                return false;
            }
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool SetAutoScan(bool value)
        {
            // Follows the same order as the other boolean setters: select, choose a single-value
            // container, store 1 or 0, then send.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOSCAN))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			if(value)
			{
                this.CapValue = 1;
			}
			else
			{
                this.CapValue = 0;
			}
            return this.CapSet();
        }
        public bool GetPixelFlavor(ref short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELFLAVOR))
            {
                return false;
            }
            // The pixel flavor is passed through as a raw short code, truncated by the cast like
            // the other short getters.
            if (this.CapGetCurrent())
            {
                value = (short)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetPixelFlavor(short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELFLAVOR))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetUnits(ref short value)
        {
            // The unit code is read raw. Resolution and frame values elsewhere are only meaningful
            // in whatever units the source currently uses.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_UNITS))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                value = (short)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetUnits(short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_UNITS))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.CapValue = value;
            return this.CapSet();
        }
        /// <summary>
        /// The pixel type is returned as a short code. GetImagePixelType further down reads the
        /// pixel type of the current image instead, through a different enum cast.
        /// </summary>
        public bool GetPixelType(ref short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELTYPE))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                value = (short)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetPixelType(short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELTYPE))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetBitDepth(ref short value)
        {
            // The bit depth is read with CapGetCurrent and cast to short, so a depth of 8 comes
            // back as 8.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BITDEPTH))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                value = (short)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetBitDepth(short value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BITDEPTH))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetPaperDetectable(ref bool value)
        {
            // Read-only, using the usual non-zero to true mapping. There is no setter because the
            // value only reports what the source can detect.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_PAPERDETECTABLE))
            {
                return false;
            }
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool GetDuplex(ref int value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DUPLEX))
            {
                return false;
            }
            // The duplex value is kept as an int instead of being reduced to a flag, so a source
            // reporting 2 gives 2 rather than true.
            if (this.CapGet())
            {
                value = (int)this.CapValue;
                return true;
            }
            return false;
		}
		/// <summary>
		/// The status comes only from local flags. With SourceEnabled set, a TransferIdle of zero means acquiring and
		/// anything else means enabled. Otherwise SourceOpen tells opened from closed.
		/// </summary>
		public Dynamsoft.TWAIN.Enums.TWDataSourceStatus GetSourceStatus()
		{
            // The success code is set before the checks because none of the branches below can
            // fail.
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // SourceEnabled is tested before SourceOpen, so an enabled source never reports merely
            // opened even though it is open too.
            if (this.SourceEnabled)
			{
                if (this.TransferIdle == 0)
				{
					return Dynamsoft.TWAIN.Enums.TWDataSourceStatus.TWDSS_ACQUIRING;
				}
				else
				{
					return Dynamsoft.TWAIN.Enums.TWDataSourceStatus.TWDSS_ENABLED;
				}
			}
            if (this.SourceOpen)
			{
				return Dynamsoft.TWAIN.Enums.TWDataSourceStatus.TWDSS_OPENED;
			}
			else
			{
				return Dynamsoft.TWAIN.Enums.TWDataSourceStatus.TWDSS_CLOSED;
			}
		}
        #endregion

        #region 2. CapNegotiation Functions of Data Sources
        public bool GetContrast(ref float value)
        {
            // Contrast is read as a float through CapGetCurrent, and a fractional value such as
            // -12.5 survives the cast.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_CONTRAST))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                value = (float)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetContrast(float value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_CONTRAST))
            {
                return false;
            }
			if(!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            // The float is stored unchanged, so fractional contrast values are sent to the source
            // as given, within the range the source accepts.
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetBrightness(ref float value)
        {
            // Works the same way as GetContrast, on the brightness capability.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BRIGHTNESS))
            {
                return false;
            }
            if (this.CapGetCurrent())
            {
                value = (float)this.CapValue;
                return true;
            }
            return false;
        }
        public bool SetBrightness(float value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BRIGHTNESS))
            {
                return false;
            }
			if(!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            // The value goes into CapValue only after both the selection and the container type
            // have succeeded. An earlier failure leaves the source untouched.
            this.CapValue = value;
            return this.CapSet();
        }
        public bool GetFeederLoaded(ref bool value)
        {
            // Read-only. A non-zero value means paper is present, and a failed read leaves the
            // caller's flag as it was.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDERLOADED))
            {
                return false;
            }
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool GetFeederEnabled(ref bool value)
        {
            // Works as a pair with SetFeederEnabled and uses the same 1 or 0 encoding.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDERENABLED))
            {
                return false;
            }
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool SetFeederEnabled(bool value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDERENABLED))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			// The flag becomes 1 or 0 before CapSet, matching the non-zero test used by
			// GetFeederEnabled.
			if(value)
			{
                this.CapValue = 1;
			}
			else
			{
                this.CapValue = 0;
			}
            return this.CapSet();
        }
        public bool GetDuplexEnabled(ref bool value)
        {
            // The duplex-enabled flag is read as true or false, unlike GetDuplex, which returns
            // the raw int.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DUPLEXENABLED))
            {
                return false;
            }
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool SetDuplexEnabled(bool value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DUPLEXENABLED))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			// Enabling duplex sends 1 and disabling sends 0. Whether the source accepts the value
			// is reported only by CapSet's result.
			if(value)
			{
                this.CapValue = 1;
			}
			else
			{
                this.CapValue = 0;
			}
            return this.CapSet();
        }
        public bool GetAutoFeed(ref bool value)
        {
            // The auto-feed flag uses the same CapGet and non-zero mapping as the other feeder
            // flags.
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOFEED))
            {
                return false;
            }
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool SetAutoFeed(bool value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOFEED))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			// Sends 1 or 0 to the auto-feed capability through the usual three-step order.
			if(value)
			{
                this.CapValue = 1;
			}
			else
			{
                this.CapValue = 0;
			}
            return this.CapSet();
        }
        public bool GetAutoBrightness(ref bool value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_AUTOBRIGHT))
            {
                return false;
            }

            // The automatic brightness flag is read with CapGet. It is separate from the numeric
            // brightness that GetBrightness reads with CapGetCurrent.
            if (this.CapGet())
            {
                if (this.CapValue != 0)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
                return true;
            }
            return false;
        }
        public bool SetAutoBrightness(bool value)
        {
            if (!this.SelectCapability(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_AUTOBRIGHT))
            {
                return false;
            }
            if (!this.SetCapType(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			// Turning automatic brightness on or off sends 1 or 0. It leaves the numeric
			// brightness value as it is.
			if(value)
			{
                this.CapValue = 1;
			}
			else
			{
                this.CapValue = 0;
			}
            return this.CapSet();
        }
        /// <summary>
        /// In single-value mode the index is ignored and the one region FrameValue is overwritten. In list
        /// mode, an index at or past the end appends one region, so index 10 on a list of 2 adds a
        /// third entry rather than filling slot 10. Negative indexes set the index error.
        /// </summary>
        public bool SetImageRegion(short index, float left, float top, float right, float bottom)
        {
            // Success is recorded first, so only the negative-index branch leaves an error code
            // behind.
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // The mode comes from Container.ConType as left by the last negotiation, not from the
            // arguments. The same call can therefore hit FrameValue or FrameItems depending on
            // earlier calls.
            if((TWCapType)this.Container.ConType == TWCapType.TWON_ONEVALUE)
            {
                this.FrameValue.Left = left;
                this.FrameValue.Top = top;
                this.FrameValue.Right = right;
                this.FrameValue.Bottom = bottom;
                return true;
            }

            if(index >= 0)
            {
                // Appending always goes to the end, so the position a new region lands at is
                // FrameItems.Count, whatever index was passed in.
                if(index >= this.FrameItems.Count)
                {
                    ImageRegion region = new ImageRegion();
                    region.Left = left;
                    region.Top = top;
                    region.Right = right;
                    region.Bottom = bottom;
                    FrameItems.Add(region);
                }
                else
                {
                    ImageRegion region = FrameItems[index];
                    region.Left = left;
                    region.Top = top;
                    region.Right = right;
                    region.Bottom = bottom;
                }
                return true;
            }
            else
            {
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// The region getters read FrameValue in single-value mode whatever the index. In list mode the
        /// bound is GetItemCount(), not the region list count, and a failed read sets value to 0.
        /// </summary>
        public bool GetRegionBottom(short index, ref float value)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // The mode check comes before the index check, so in single-value mode even index -1
            // returns FrameValue and succeeds.
            if ((TWCapType)this.Container.ConType == TWCapType.TWON_ONEVALUE)
            {
                value = this.FrameValue.Bottom;
                return true;
            }
            if (index >= 0 && index < GetItemCount())
            {
                // The index is checked against GetItemCount() but read from FrameItems. FrameItems
                // must hold at least that many entries for the read to succeed.
                ImageRegion region = FrameItems[index];
                value = region.Bottom;
                return true;
            }
            else
            {
                value = 0;
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool GetRegionTop(short index, ref float value)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // Follows the same rules as GetRegionBottom and returns the Top edge instead.
            if ((TWCapType)this.Container.ConType == TWCapType.TWON_ONEVALUE)
            {
                value = this.FrameValue.Top;
                return true;
            }
            if (index >= 0 && index < GetItemCount())
            {
                ImageRegion region = FrameItems[index];
                value = region.Top;
                return true;
            }
            else
            {
                value = 0;
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool GetRegionRight(short index, ref float value)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // Follows the same rules as GetRegionBottom and returns the Right edge instead.
            if ((TWCapType)this.Container.ConType == TWCapType.TWON_ONEVALUE)
            {
                value = this.FrameValue.Right;
                return true;
            }
            if (index >= 0 && index < GetItemCount())
            {
                ImageRegion region = FrameItems[index];
                value = region.Right;
                return true;
            }
            else
            {
                value = 0;
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool GetRegionLeft(short index, ref float value)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // Follows the same rules as GetRegionBottom and returns the Left edge instead.
            if ((TWCapType)this.Container.ConType == TWCapType.TWON_ONEVALUE)
            {
                value = this.FrameValue.Left;
                return true;
            }
            if (index >= 0 && index < GetItemCount())
            {
                ImageRegion region = FrameItems[index];
                value = region.Left;
                return true;
            }
            else
            {
                value = 0;
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// Both value getters bound the index by GetItemCount(). A failed read returns 0, or "Error" for text,
        /// along with the index error.
        /// </summary>
        public bool GetDoubleValue(int index, ref double value)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // A negative index, or one at or past GetItemCount(), fails. With 3 items, indexes 0
            // to 2 succeed and index 3 fails.
            if (index < 0 || index >= GetItemCount())
            {
                value = 0;
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
            // DoubleItems must hold at least GetItemCount() entries, because the bound check uses
            // that count rather than DoubleItems itself.
            value = Convert.ToDouble(this.DoubleItems[index]);
            return true;
        }
        public bool GetStringValue(int index, ref string text)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if (index < 0 || index >= GetItemCount())
            {
                text = ("Error");
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
            // The stored item goes through Convert.ToString, and StringItems must cover every
            // index that GetItemCount() allows.
            text = Convert.ToString(this.StringItems[index]);
            return true;
        }
        public bool SetStringValue(int index, string text)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // Uses the same append-or-overwrite rule as SetImageRegion. On an empty list, index 5
            // stores the text at position 0.
            if(index >= 0)
            {
                if (index >= this.StringItems.Count)
                {
                    this.StringItems.Add(text);
                }
                else
                {
                    this.StringItems[index] = text;
                }
                return true;
            }
            else
            {
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool SetDoubleValue(int index, double value)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // An index below Count overwrites that entry. Any larger index appends, so the list
            // never has gaps.
            if(index >= 0)
            {
                if (index >= this.DoubleItems.Count)
                {
                    this.DoubleItems.Add(value);
                }
                else
                {
                    this.DoubleItems[index] = value;
                }
                return true;
            }
            else
            {
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public int GetRecordCount()
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            // The count comes from BarcodeCount alone and is not checked against the lengths of
            // BarcodeTexts or BarcodeFields.
            return this.BarcodeCount;
        }
        /// <summary>
        /// BarcodeCount is the record count. Outside 0 to BarcodeCount-1, text is "Error" and the index error is set.
        /// </summary>
        public bool GetRecordText(int index, out string text)
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if(index >= 0 && index < this.BarcodeCount)
            {
                // BarcodeTexts must hold at least BarcodeCount entries, because the bound check
                // uses BarcodeCount.
                text = this.BarcodeTexts.At(index);
                return true;
            }
            else
            {
                text = ("Error");
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// GetBarcodeSlot(barcodeField) returns -1 for a field with no list. The success code is set only after
        /// a value has been read.
        /// </summary>
        public bool GetBarcodeField(Dynamsoft.TWAIN.Enums.TWEIBarcode barcodeField, int index, out int value)
        {
            // Setting value to 0 first means every failure path hands back 0.
            value = 0;
            int theBarcodeIndex = this.GetBarcodeSlot(barcodeField);
            if(theBarcodeIndex == -1)
            {
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
            else
            {
                if (index >= 0 && index < this.BarcodeCount)
                {
                    // The field slot selects the list and the index selects the record inside it.
                    // That list must hold at least BarcodeCount values, and the result is cast to
                    // int.
                    value = (int)this.BarcodeFields.At(theBarcodeIndex).Values.At(index);
                    this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
                    return true;
                }
                this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public Dynamsoft.TWAIN.Enums.TWEIMagType MagType()
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            Dynamsoft.TWAIN.Enums.TWEIMagType tweimagType;
            
            tweimagType = Dynamsoft.TWAIN.Enums.TWEIMagType.TWMD_INVALID;
            // Only 0 and 1 are cast to enum members. Any other stored value, for example 2 or -1,
            // gives TWMD_INVALID.
            if (this.MagneticType < 2 && this.MagneticType >= 0)
            {
                tweimagType = (Dynamsoft.TWAIN.Enums.TWEIMagType)this.MagneticType;
            }
            return tweimagType;
        }
        public string MagData()
        {
            this.SetLastError(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            string text;
            
            text = null;
            // Returns null when there is no magnetic data, which is different from an empty array.
            if(this.MagneticData != null)
            {
                // The bytes are decoded as ASCII, so the .NET decoder turns any byte above 0x7F
                // into '?'.
                text = System.Text.Encoding.ASCII.GetString(this.MagneticData);
            }
            return text;
        }
        #endregion

        #region Fields of DataSource
        public int GetCurrentIndex()
        {
            // Indexes stores unsigned numbers and these casts wrap instead of throwing.
            // SetCurrentIndex(-1) stores 4294967295, and GetCurrentIndex then reads it back as -1.
            return (int)this.Indexes.Current;
        }
        public void SetCurrentIndex(int value)
        {
            this.Indexes.Current = (uint)value;
        }
        public double GetCurrentValue()
        {
            // The Range accessors read and write Range directly. They make no SelectCapability or
            // CapSet call, so they act only on the values already held there.
            return Range.Current;
        }
        public void SetCurrentValue(double value)
        {
            Range.Current = value;
        }
        public int GetDefaultIndex()
        {
            // The default index uses the same unsigned wrapping as the current index.
            return (int)this.Indexes.Default;
        }
        public void SetDefaultIndex(int value)
        {
            this.Indexes.Default = (uint)value;
        }
        public double GetDefaultValue()
        {
            return Range.Default;
        }
        public void SetDefaultValue(double value)
        {
            Range.Default = value;
        }
        public double GetMaxValue()
        {
            // Nothing here checks that Min, Max, Step and the current value are consistent. A
            // setter will store a Min larger than Max as given.
            return Range.Max;
        }
        public void SetMaxValue(double value)
        {
            Range.Max = value;
        }
        public double GetMinValue()
        {
            return Range.Min;
        }
        public void SetMinValue(double value)
        {
            Range.Min = value;
        }
        public double GetStepSize()
        {
            return Range.Step;
        }
        public void SetStepSize(double value)
        {
            Range.Step = value;
        }

        public TWCapType GetCapType()
        {
            // Returns the container type left by the last negotiation. The region getters and
            // SetImageRegion branch on this same value.
            return (TWCapType)this.Container.ConType;
        }
        public double GetCapValue()
        {
            // This is direct access to the value shared by all the capability methods. Setting it
            // between SelectCapability and CapSet changes what gets sent.
            return this.CapValue;
        }
        public void SetCapValue(double value)
        {
            this.CapValue = value;
        }

        public string GetCapValueString()
        {
            // The string passes through FileNameValue conversions in both directions, so its form
            // depends on those conversion operators.
            return (string)this.CapValueString;
        }
        public void SetCapValueString(string name)
        {
            this.CapValueString = (FileNameValue)name;
        }

        public string GetCurrentSourceName()
        {
            // Returns the product name from SourceIdentity, converted to string.
            return (string)this.SourceIdentity.ProductName;
        }

        public bool GetDisableSourceAfterAcquire()
        {
            // These flag accessors only read or write their field and never contact the source.
            return DisableSourceAfterAcquire;
        }
        public void SetDisableSourceAfterAcquire(bool value)
        {
            DisableSourceAfterAcquire = value;
        }

        public bool GetModalUI()
        {
            return this.ModalUI;
        }
        public void SetModalUI(bool value)
        {
            this.ModalUI = value;
        }

        public bool GetShowUI()
        {
            return ShowUI;
        }
        public void SetShowUI(bool value)
        {
            ShowUI = value;
        }

        public int GetImageBitsPerPixel()
        {
            // The image getters read CurrentImageInfo as it is. BuildImageParametersXml reports
            // the same fields.
            return this.CurrentImageInfo.BitsPerPixel;
        }

        public int GetDocumentNumber()
        {
            // The layout numbers are cast to int on the way out.
            return (int)this.CurrentImageLayout.DocumentNumber;
        }
        public float BottomEdge()
        {
            // The edges come from the layout of the current image, CurrentImageLayout.Frame. They
            // are not the regions kept in FrameValue or FrameItems by SetImageRegion.
            return this.CurrentImageLayout.Frame.Bottom;
        }
        public float LeftEdge()
        {
            return this.CurrentImageLayout.Frame.Left;
        }

        public int GetFrameNumber()
        {
            return (int)this.CurrentImageLayout.FrameNumber;
        }
        public float RightEdge()
        {
            return this.CurrentImageLayout.Frame.Right;
        }
        public float TopEdge()
        {
            return this.CurrentImageLayout.Frame.Top;
        }

        public int GetPageNumber()
        {
            return (int)this.CurrentImageLayout.PageNumber;
        }

        public int GetImageLength()
        {
            return this.CurrentImageInfo.ImageLength;
        }
        public TWICapFilterType GetImagePixelType()
        {
            // Casting to the enum never throws, so a pixel type with no matching name still comes
            // back as that number.
            return (TWICapFilterType)this.CurrentImageInfo.PixelType;
        }
        public int GetImageWidth()
        {
            return this.CurrentImageInfo.ImageWidth;
        }
        public float GetImageXResolution()
        {
            return this.CurrentImageInfo.XResolution;
        }
        public float GetImageYResolution()
        {
            return this.CurrentImageInfo.YResolution;
        }

        public TWICapSetupXFer GetTransferMode()
        {
            // BuildTransferXml writes its File element only when this returns TWSX_FILE.
            return this.TransferMode;
        }
        #endregion

        #region Private methods

        public override void NotifySourceUIClose()
        {
            // Each notifier forwards to the callback only when one is set. With no callback the
            // event is dropped silently.
            if (AcquireCallback != null)
            {
                this.AcquireCallback.OnSourceUIClose();
            }
        }
        public override void NotifyTransferError()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnTransferError();
            }
        }
        public override void NotifyTransferCancelled()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnTransferCancelled();
            }
        }
        public override void NotifyPostAllTransfers()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnPostAllTransfers();
            }
        }
        public override void NotifyPreAllTransfers()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnPreAllTransfers();
            }
        }
        /// <summary>
        /// A false return from OnPreTransfer calls CancelTransfers(), the same path used after a rejected image.
        /// </summary>
        public override void HandlePreTransfer()
        {
            if (this.AcquireCallback != null)
            {
                if (!this.AcquireCallback.OnPreTransfer())
                {
                    this.CancelTransfers();
                }
            }
        }
        /// <summary>
        /// Passes the bitmap to PostTransferBitmap, so it gets the same callback, report and cancel
        /// handling as any other delivered image.
        /// </summary>
        public override void DeliverBitmap(Bitmap bitmap)
        {
            this.PostTransferBitmap(bitmap);
        }
        /// <summary>
        /// This method and the four notifiers after it call the same callback methods as the group
        /// above, so either name for an event reaches the same handler.
        /// </summary>
        public override void NotifySourceUIClosed()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnSourceUIClose();
            }
        }
        public override void NotifyTransferFailed()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnTransferError();
            }
        }
        public override void NotifyTransferAborted()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnTransferCancelled();
            }
        }
        public override void NotifyAllTransfersDone()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnPostAllTransfers();
            }
        }
        public override void NotifyAllTransfersStarted()
        {
            if (this.AcquireCallback != null)
            {
                this.AcquireCallback.OnPreAllTransfers();
            }
        }
        
        /// <summary>
        /// Writes the resolution and frame elements only when XResolution is non-zero. Otherwise the result
        /// is the empty parameters element.
        /// </summary>
        string BuildImageParametersXml()
        {
            // AppendFormat uses the current culture here, so a resolution of 300.5 may be written
            // with a comma in some cultures.
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<Image_Parameters>");
            if(this.CurrentImageInfo.XResolution != 0)
            {
                // The Paper attribute takes eight entries of BitsPerSample, so that array must hold at least
                // eight values or indexing throws, and BuildTransferXml then returns the error
                // report.
                builder.AppendFormat("<Image_Resolution Angle=\"{0}\" Units=\"{1}\" XResolution=\"{2}\" XResolutionUnits=\"{3}\" YResolution=\"{4}\" YResolutionUnits=\"{5}\" Paper=\"{6},{7},{8},{9},{10},{11},{12},{13},{14}\" AutoSizeDetection=\"{15}\" WidthFactor=\"{16}\" />", this.CurrentImageInfo.XResolution, this.CurrentImageInfo.YResolution, this.CurrentImageInfo.ImageWidth, this.CurrentImageInfo.ImageLength, this.CurrentImageInfo.BitsPerPixel,
                        this.CurrentImageInfo.SamplesPerPixel, this.CurrentImageInfo.BitsPerSample[0], this.CurrentImageInfo.BitsPerSample[1], this.CurrentImageInfo.BitsPerSample[2], this.CurrentImageInfo.BitsPerSample[3], this.CurrentImageInfo.BitsPerSample[4], this.CurrentImageInfo.BitsPerSample[5], this.CurrentImageInfo.BitsPerSample[6], this.CurrentImageInfo.BitsPerSample[7], this.CurrentImageInfo.Planar ? "True" : "False", this.CurrentImageInfo.PixelType, this.CurrentImageInfo.Compression);
                builder.AppendFormat("<Imag_Frame Top=\"{0}\" Left=\"{1}\" Bottom=\"{2}\" Right=\"{3}\" Unit=\"{4}\" Duplex=\"{5}\" PixelFlavor=\"{6}\"/>", this.CurrentImageLayout.Frame.Left, this.CurrentImageLayout.Frame.Top, this.CurrentImageLayout.Frame.Right, this.CurrentImageLayout.Frame.Bottom, this.CurrentImageLayout.DocumentNumber, this.CurrentImageLayout.PageNumber, this.CurrentImageLayout.FrameNumber);
            }
            // The closing tag is appended on both paths, so the element is always closed, even
            // when it is empty.
            builder.Append("</Image_Parameters>");
            return builder.ToString();
        }
        bool IsPrintableAscii(byte value)
        {
            try
            {
                // Printable means space through tilde, 0x20 to 0x7E. For example, 'A' (0x41)
                // passes, while tab (0x09) and NUL fail.
                return System.Text.RegularExpressions.Regex.IsMatch(System.Text.Encoding.ASCII.GetString(new byte[] { value }), "^[\x20-\x7e]$");
            }
            catch
            {
            }
            // The empty catch falls through to false, so any exception from decoding or matching
            // makes the byte count as non-printable.
            return false;
        }
        string EncodeBarcodeText(byte[] data, ref bool encoded)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            encoded = false;
            // The scan stops at the first non-printable byte, because one such byte is enough to
            // switch the whole array to Base64.
            for (int i = 0; i < data.Length; i++)
            {
                if (!IsPrintableAscii(data[i]))
                {
                    encoded = true;
                    break;
                }
            }
            if (encoded)
            {
                // The whole array is encoded, not just the bad bytes. For example, 'A', 'B', 0x09
                // gives QUIJ with encoded set to true.
                builder.Append(System.Convert.ToBase64String(data));
            }
            else
            {
                // All bytes are printable ASCII here, so decoding them as UTF-8 gives the same
                // characters. An empty array gives an empty string and encoded stays false.
                builder.Append(System.Text.Encoding.UTF8.GetString(data));
            }
            return builder.ToString();
        }
        string BuildBarcodeParametersXml()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<Barcode_Parameters>");
            
            // The report reads the six barcode-type lists at fixed slots 0 to 5, so every one must
            // exist and hold at least as many entries as the record count (BarcodeCount); if any fails, the
            // type element is left out for every record and only the text is written.
            bool hasBarcodeTypes = this.BarcodeFields != null && this.BarcodeFields.Count > barcodeField5 && this.BarcodeFields.At(barcodeField2).Values != null && this.BarcodeFields.At(barcodeField2).Values.Count >= this.BarcodeCount && this.BarcodeFields.At(barcodeField5).Values != null && this.BarcodeFields.At(barcodeField5).Values.Count >= this.BarcodeCount && this.BarcodeFields.At(barcodeField0).Values != null && this.BarcodeFields.At(barcodeField0).Values.Count >= this.BarcodeCount && this.BarcodeFields.At(barcodeField1).Values != null && this.BarcodeFields.At(barcodeField1).Values.Count >= this.BarcodeCount && this.BarcodeFields.At(barcodeField4).Values != null && this.BarcodeFields.At(barcodeField4).Values.Count >= this.BarcodeCount && this.BarcodeFields.At(barcodeField3).Values != null && this.BarcodeFields.At(barcodeField3).Values.Count >= this.BarcodeCount; 

            // When BarcodeCount is zero or negative the loop does not run, and only the empty
            // parameters element is returned.
            for (int i = 0; i < this.BarcodeCount; i++)
            {
                // Each group is closed at the end of its own iteration, so N records give N opening
                // and N closing group tags.
                builder.Append("<Barcode_Group>");
                
                if (hasBarcodeTypes)
                {
                    builder.AppendFormat("<Barcode_Type BarcodeType16=\"{0}\" BarcodeType128=\"{1}\" BarcodeType128_11=\"{2}\" BarcodeType128_10=\"{3}\" BarcodeType128_Auto=\"{4}\" BarcodeType39EXT=\"{5}\"/>",
                     this.BarcodeFields.At(barcodeField2).Values.At(i), this.BarcodeFields.At(barcodeField5).Values.At(i), this.BarcodeFields.At(barcodeField0).Values.At(i), this.BarcodeFields.At(barcodeField1).Values.At(i), this.BarcodeFields.At(barcodeField4).Values.At(i), this.BarcodeFields.At(barcodeField3).Values.At(i));                   
                }
                // Text is read by record position from BarcodeTexts, so a non-empty BarcodeTexts is taken to hold at
                // least BarcodeCount entries.
                if (this.BarcodeTexts.Count != 0)
                {
                    bool encoded = false;
                    // Trailing NUL characters are trimmed first, so a padded "ABC\0\0" is written
                    // as plain ABC. ASCII.GetBytes also turns non-ASCII characters into '?' before
                    // the printable check.
                    string text = this.EncodeBarcodeText(System.Text.Encoding.ASCII.GetBytes(this.BarcodeTexts.At(i).TrimEnd(new char[] { '\0' })), ref encoded);
                    builder.Append("<BarcodeText Encoding=\"");
                    // The Encoding attribute tells a reader whether the element text is Base64 or
                    // plain text.
                    builder.Append(encoded ? "True" : "False");
                    builder.Append("\">");
                    builder.Append(text);
                    builder.Append("</BarcodeText>");
                }
                builder.Append("</Barcode_Group>");
            }
            builder.Append("</Barcode_Parameters>");
            return builder.ToString();
        }
        /// <summary>
        /// The barcode section is written only when HasExtendedInfo is set. With it clear, only the empty
        /// wrapper element is returned.
        /// </summary>
        string BuildExtendedInfoXml()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<Extended_Image_Bar_Code>");
            // When HasExtendedInfo is set, the barcode parameters are written first and the
            // magnetic data section follows them.
            if (this.HasExtendedInfo)
            {
                builder.Append(this.BuildBarcodeParametersXml());
                builder.Append(this.BuildMagneticDataXml());
            }
            builder.Append("</Extended_Image_Bar_Code>");
            return builder.ToString();
        }
        /// <summary>
        /// Builds the report in a fixed order: an optional File element, then the image parameters
        /// inside Report_Parameters, then the extended info inside a CDATA Annotations block so its
        /// markup is carried as text. Any exception replaces the whole report.
        /// </summary>
        private string BuildTransferXml()
        {
            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder("<XML_Doc>");
                // A null TransferFileName throws on Length. The catch below then returns the
                // message-only report.
                if(this.TransferFileName.Length != 0 && (this.TransferMode == TWICapSetupXFer.TWSX_FILE))
                {
                    builder.Append("<File Path=\"");
                    builder.Append(this.TransferFileName);
                    builder.Append("\"/>");
                }
                builder.Append("<Report_Parameters>");
                builder.Append(this.BuildImageParametersXml());
                builder.Append("</Report_Parameters>");
                builder.Append("<Annotations><![CDATA[");
                builder.Append(this.BuildExtendedInfoXml());
                builder.Append("]]></Annotations>");
                builder.Append("</XML_Doc>");
                return builder.ToString();
            }
            catch(System.Exception e)
            {
                // The exception message is placed inside XML_Doc as it is, with no other elements,
                // so callers get a document of the same root name in both cases.
                return "<XML_Doc>" + e.Message + "</XML_Doc>";
            }

        }

        /// <summary>
        /// When no callback is registered, the bitmap is dropped and no report is built. A false
        /// return from OnPostTransfer calls CancelTransfers().
        /// </summary>
        public override void PostTransferBitmap(Bitmap bitmap)
        {
            if (this.AcquireCallback != null)
            {
                // PassThroughBitmap returns the same instance, so the callback receives the bitmap
                // that was passed in. The report is built afterwards, while the call's arguments
                // are evaluated.
                Bitmap processed = PassThroughBitmap(bitmap);
                if (!this.AcquireCallback.OnPostTransfer(processed, this.BuildTransferXml()))
                {
                    this.CancelTransfers();
                }
            }
        }

        /// <summary>
        /// Same rule as HandlePreTransfer: if the handler refuses, CancelTransfers() is called.
        /// </summary>
        public override void HandlePreTransferStart()
        {
            // Same as HandlePreTransfer, including cancelling all transfers when the callback
            // returns false.
            if (AcquireCallback != null)
            {
                if (!AcquireCallback.OnPreTransfer())
                {
                    this.CancelTransfers();
                }
            }
        }

        #endregion
        public void SetCallback(IAcquireCallback callback)
        {
            // Replaces any earlier callback. Passing null makes every notifier and
            // PostTransferBitmap do nothing.
            this.AcquireCallback = callback;
        }
        #region Self code

        /// <summary>
        /// These are the fixed slots in BarcodeFields that BuildBarcodeParametersXml reads for each
        /// barcode-type attribute.
        /// </summary>
        int barcodeField0 = 0;
        int barcodeField1 = 1;
        int barcodeField2 = 2;
        int barcodeField3 = 3;
        int barcodeField4 = 4;
        int barcodeField5 = 5;

        /// <summary>
        /// This field is null by default. Every forwarding method checks it before use.
        /// </summary>
        protected IAcquireCallback AcquireCallback;

        public Bitmap PassThroughBitmap(Bitmap bitmap)
        {
            // Returns its argument unchanged. PostTransferBitmap sends every bitmap through it
            // before calling the callback.
            return bitmap;
        }
        #endregion
	}
}
