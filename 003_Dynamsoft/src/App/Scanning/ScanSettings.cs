using System;
using Dynamsoft.TWAIN.Enums;
using Dynamsoft.TWAIN.Interface;
using System.Drawing;
using K;

namespace App.Scanning
{ 
	partial class ScanSettings : IScannerOperations
	{
        public ScanSettings(){}
        #region 1. Common Functions of Data Sources
        /// <summary>
        /// Every capability accessor follows one order: A(capability) selects the capability, then
        /// N() or m() reads it into BuB. On any false step the ref value is left unchanged and
        /// false is returned.
        /// </summary>
        public bool GetTransferCount(ref short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_XFERCOUNT))
            {
                return false;
            }
            if (this.N())
            {
                value = (short)this.BuB;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Setters select the capability, then ask for a single-value container, then put the value
        /// in BuB before L() sends it. Changing BuB before the two selections would send nothing
        /// useful.
        /// </summary>
        public bool SetTransferCount(short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_XFERCOUNT))
            {
                return false;
            }
            if (!this.A(TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.BuB = (double) value;
            return this.L();
        }
        public bool GetIndicators(ref bool value)
		{
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_INDICATORS))
            {
                return false;
            }
			if(this.m())
			{
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_INDICATORS))
            {
                return false;
            }
            if (!this.A(TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
			if(value)
			{
                this.BuB = 1;
			}
			else
			{
                this.BuB = 0;
			}
            return this.L();
		}
        public bool GetXResolution(ref float value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_XRESOLUTION))
            {
                return false;
            }
            if (this.N())
            {
                value = (float)this.BuB;
                return true;
            }
            return false;
        }
        /// <summary>
        /// One value sets both axes. X is sent first; if it fails, Y is never tried. If X succeeds
        /// and Y fails, X stays changed while the method reports false.
        /// </summary>
        public bool SetResolution(float value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_XRESOLUTION))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.BuB = (double)value;
            if (!this.L())
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_YRESOLUTION))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetSupportedSizes(ref short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_SUPPORTEDSIZES))
            {
                return false;
            }
            if (this.N())
            {
                value = (short)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetSupportedSizes(short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_SUPPORTEDSIZES))
            {
                return false;
            }
            if (!this.A(TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.BuB = (double)value;
            return this.L();
        }
		/// <summary>
		/// Writing 1 asks the source to act once; there is no value to read back.
		/// </summary>
		public bool FeedPage()
		{
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDPAGE))
			{
				return false;
			}
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.BuB = 1;
			return this.L();
		}
		public bool RewindPage()
		{
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_REWINDPAGE))
			{
				return false;
			}
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
            {
                return false;
            }
            this.BuB = 1;
			return this.L();
		}
        public bool GetUiControllable(ref bool value)
		{
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_UICONTROLLABLE))
			{
				return false;
			}
			if(this.m())
			{
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DEVICEONLINE))
			{
				return false;
			}
			if(this.m())
			{
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOSCAN))
            {
                return false;
            }
            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOSCAN))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			if(value)
			{
                this.BuB = 1;
			}
			else
			{
                this.BuB = 0;
			}
            return this.L();
        }
        public bool GetPixelFlavor(ref short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELFLAVOR))
            {
                return false;
            }
            if (this.N())
            {
                value = (short)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetPixelFlavor(short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELFLAVOR))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetUnits(ref short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_UNITS))
            {
                return false;
            }
            if (this.N())
            {
                value = (short)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetUnits(short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_UNITS))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetPixelType(ref short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELTYPE))
            {
                return false;
            }
            if (this.N())
            {
                value = (short)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetPixelType(short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_PIXELTYPE))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetBitDepth(ref short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BITDEPTH))
            {
                return false;
            }
            if (this.N())
            {
                value = (short)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetBitDepth(short value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BITDEPTH))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetPaperDetectable(ref bool value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_PAPERDETECTABLE))
            {
                return false;
            }
            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DUPLEX))
            {
                return false;
            }
            if (this.m())
            {
                value = (int)this.BuB;
                return true;
            }
            return false;
		}
		/// <summary>
		/// The status comes only from local flags. With BuJ set, a BUi of zero means acquiring and
		/// anything else means enabled. Otherwise BuM tells opened from closed.
		/// </summary>
		public Dynamsoft.TWAIN.Enums.TWDataSourceStatus GetSourceStatus()
		{
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if (this.BuJ)
			{
                if (this.Bui == 0)
				{
					return Dynamsoft.TWAIN.Enums.TWDataSourceStatus.TWDSS_ACQUIRING;
				}
				else
				{
					return Dynamsoft.TWAIN.Enums.TWDataSourceStatus.TWDSS_ENABLED;
				}
			}
            if (this.BuM)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_CONTRAST))
            {
                return false;
            }
            if (this.N())
            {
                value = (float)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetContrast(float value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_CONTRAST))
            {
                return false;
            }
			if(!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetBrightness(ref float value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BRIGHTNESS))
            {
                return false;
            }
            if (this.N())
            {
                value = (float)this.BuB;
                return true;
            }
            return false;
        }
        public bool SetBrightness(float value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_BRIGHTNESS))
            {
                return false;
            }
			if(!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
            this.BuB = (double)value;
            return this.L();
        }
        public bool GetFeederLoaded(ref bool value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDERLOADED))
            {
                return false;
            }
            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDERENABLED))
            {
                return false;
            }
            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_FEEDERENABLED))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			if(value)
			{
                this.BuB = 1;
			}
			else
			{
                this.BuB = 0;
			}
            return this.L();
        }
        public bool GetDuplexEnabled(ref bool value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DUPLEXENABLED))
            {
                return false;
            }
            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_DUPLEXENABLED))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			if(value)
			{
                this.BuB = 1;
			}
			else
			{
                this.BuB = 0;
			}
            return this.L();
        }
        public bool GetAutoFeed(ref bool value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOFEED))
            {
                return false;
            }
            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.CAP_AUTOFEED))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			if(value)
			{
                this.BuB = 1;
			}
			else
			{
                this.BuB = 0;
			}
            return this.L();
        }
        public bool GetAutoBrightness(ref bool value)
        {
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_AUTOBRIGHT))
            {
                return false;
            }

            if (this.m())
            {
                if (this.BuB != 0)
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
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapability.ICAP_AUTOBRIGHT))
            {
                return false;
            }
            if (!this.A(Dynamsoft.TWAIN.Enums.TWCapType.TWON_ONEVALUE))
			{
				return false;
			}
			if(value)
			{
                this.BuB = 1;
			}
			else
			{
                this.BuB = 0;
			}
            return this.L();
        }
        /// <summary>
        /// In single-value mode the index is ignored and the one region BuC is overwritten. In list
        /// mode, an index at or past the end appends one region, so index 10 on a list of 2 adds a
        /// third entry rather than filling slot 10. Negative indexes set the index error.
        /// </summary>
        public bool SetImageRegion(short index, float left, float top, float right, float bottom)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if((TWCapType)this.Buc.BXG == TWCapType.TWON_ONEVALUE)
            {
                this.BuC.BZo = left;
                this.BuC.BZP = top;
                this.BuC.BZp = right;
                this.BuC.BZQ = bottom;
                return true;
            }

            if(index >= 0)
            {
                if(index >= this.BuA.Count)
                {
                    ImageRegion huTemp2 = new ImageRegion();
                    huTemp2.BZo = left;
                    huTemp2.BZP = top;
                    huTemp2.BZp = right;
                    huTemp2.BZQ = bottom;
                    BuA.Add(huTemp2);
                }
                else
                {
                    ImageRegion huTemp2 = (ImageRegion)BuA[(int)index];
                    huTemp2.BZo = left;
                    huTemp2.BZP = top;
                    huTemp2.BZp = right;
                    huTemp2.BZQ = bottom;
                }
                return true;
            }
            else
            {
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// The region getters read BuC in single-value mode whatever the index. In list mode the
        /// bound is k(), not the region list count, and a failed read sets value to 0.
        /// </summary>
        public bool GetRegionBottom(short index, ref float value)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if ((TWCapType)this.Buc.BXG == TWCapType.TWON_ONEVALUE)
            {
                value = this.BuC.BZQ;
                return true;
            }
            if (index >= 0 && index < k())
            {
                ImageRegion huTemp = (ImageRegion)BuA[(int)index];
                value = huTemp.BZQ;
                return true;
            }
            else
            {
                value = 0;
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool GetRegionTop(short index, ref float value)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if ((TWCapType)this.Buc.BXG == TWCapType.TWON_ONEVALUE)
            {
                value = this.BuC.BZP;
                return true;
            }
            if (index >= 0 && index < k())
            {
                ImageRegion huTemp = (ImageRegion)BuA[(int)index];
                value = huTemp.BZP;
                return true;
            }
            else
            {
                value = 0;
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool GetRegionRight(short index, ref float value)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if ((TWCapType)this.Buc.BXG == TWCapType.TWON_ONEVALUE)
            {
                value = this.BuC.BZp;
                return true;
            }
            if (index >= 0 && index < k())
            {
                ImageRegion huTemp = (ImageRegion)BuA[(int)index];
                value = huTemp.BZp;
                return true;
            }
            else
            {
                value = 0;
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool GetRegionLeft(short index, ref float value)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if ((TWCapType)this.Buc.BXG == TWCapType.TWON_ONEVALUE)
            {
                value = this.BuC.BZo;
                return true;
            }
            if (index >= 0 && index < k())
            {
                ImageRegion huTemp = (ImageRegion)BuA[(int)index];
                value = huTemp.BZo;
                return true;
            }
            else
            {
                value = 0;
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// Both value getters bound the index by k(). A failed read returns 0, or "Error" for text,
        /// along with the index error.
        /// </summary>
        public bool GetDoubleValue(int index, ref double value)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if (index < 0 || index >= k())
            {
                value = 0;
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
            value = (double)Convert.ToDouble(this.BUz[index]);
            return true;
        }
        public bool GetStringValue(int index, ref string text)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if (index < 0 || index >= k())
            {
                text = ("Error");
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
            text = Convert.ToString(this.Bua[index]);
            return true;
        }
        /// <summary>
        /// As with regions, any index at or past the end appends, so the stored position can be
        /// lower than the index given.
        /// </summary>
        public bool SetStringValue(int index, string text)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if(index >= 0)
            {
                if (index >= this.Bua.Count)
                {
                    this.Bua.Add(text);
                }
                else
                {
                    this.Bua[index] = text;
                }
                return true;
            }
            else
            {
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public bool SetDoubleValue(int index, double value)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if(index >= 0)
            {
                if (index >= this.BUz.Count)
                {
                    this.BUz.Add(value);
                }
                else
                {
                    this.BUz[index] = value;
                }
                return true;
            }
            else
            {
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        public int GetRecordCount()
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            return this.BuH;
        }
        /// <summary>
        /// BuH is the record count. Outside 0 to BuH-1, text is "Error" and the index error is set.
        /// </summary>
        public bool GetRecordText(int index, out string text)
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            if(index >= 0 && index < this.BuH)
            {
                text = this.BuI.A(index);
                return true;
            }
            else
            {
                text = ("Error");
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// A(barcodeField) returns -1 for a field with no list. The success code is set only after
        /// a value has been read.
        /// </summary>
        public bool GetBarcodeField(Dynamsoft.TWAIN.Enums.TWEIBarcode barcodeField, int index, out int value)
        {
            value = 0;
            int theBarcodeIndex = this.A(barcodeField);
            if(theBarcodeIndex == -1)
            {
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
            else
            {
                if (index >= 0 && index < this.BuH)
                {
                    value = (int)this.Buh.A(theBarcodeIndex).Bza.A(index);
                    this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
                    return true;
                }
                this.A(Dynamsoft.TWAIN.Enums.ErrorCode.TWERR_INDEX);
                return false;
            }
        }
        /// <summary>
        /// Only stored values 0 and 1 map to a type; anything else gives TWMD_INVALID.
        /// </summary>
        public Dynamsoft.TWAIN.Enums.TWEIMagType MagType()
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            Dynamsoft.TWAIN.Enums.TWEIMagType tweimagType;
            
            tweimagType = Dynamsoft.TWAIN.Enums.TWEIMagType.TWMD_INVALID;
            if (this.BuO < 2 && this.BuO >= 0)
            {
                tweimagType = (Dynamsoft.TWAIN.Enums.TWEIMagType)this.BuO;
            }
            return tweimagType;
        }
        /// <summary>
        /// Returns null when no data is stored. Bytes above 127 come out as the ASCII replacement
        /// character.
        /// </summary>
        public string AsciiText()
        {
            this.A(Dynamsoft.TWAIN.Enums.ErrorCode.Succeed);
            string text;
            
            text = null;
            if(this.Buo != null)
            {
                text = System.Text.Encoding.ASCII.GetString(this.Buo);
            }
            return text;
        }
        #endregion

        #region Fields of DataSource
        /// <summary>
        /// Count accessors cast between int and uint, so a negative value set here is stored as a
        /// large unsigned number.
        /// </summary>
        public int LineCount()
        {
            return (int)this.Bue.BXj;
        }
        public void SetLineCount(int value)
        {
            this.Bue.BXj = (uint)value;
        }
        public double ThresholdA()
        {
            return Bud.BzA;
        }
        public void SetThresholdA(double value)
        {
            Bud.BzA = value;
        }
        public int ItemCount()
        {
            return (int)this.Bue.BXK;
        }
        public void SetItemCount(int value)
        {
            this.Bue.BXK = (uint)value;
        }
        public double ThresholdE()
        {
            return Bud.BZz;
        }
        public void SetThresholdE(double value)
        {
            Bud.BZz = value;
        }
        public double ThresholdB()
        {
            return Bud.BZy;
        }
        public void SetThresholdB(double value)
        {
            Bud.BZy = value;
        }
        public double ThresholdC()
        {
            return Bud.BZY;
        }
        public void SetThresholdC(double value)
        {
            Bud.BZY = value;
        }
        public double ThresholdD()
        {
            return Bud.BZZ;
        }
        public void SetThresholdD(double value)
        {
            Bud.BZZ = value;
        }

        public TWCapType GetCapType()
        {
            return (TWCapType)this.Buc.BXG;
        }
        public double GetCapValue()
        {
            return this.BuB;
        }
        public void SetCapValue(double value)
        {
            this.BuB = value;
        }

        public string GetSourceName()
        {
            return (string)this.Bub;
        }
        public void SetSourceName(string name)
        {
            this.Bub = (FileNameValue)name;
        }

        public string GetDeviceName()
        {
            return (string)this.BUw.BXd;
        }

        public bool IsDisplayEnabled()
        {
            return BUS;
        }
        public void SetDisplayEnabled(bool value)
        {
            BUS = value;
        }

        public bool IsThumbnailEnabled()
        {
            return this.BUs;
        }
        public void SetThumbnailEnabled(bool value)
        {
            this.BUs = value;
        }

        public bool IsProgressVisible()
        {
            return BUT;
        }
        public void SetProgressVisible(bool value)
        {
            BUT = value;
        }

        public int GetSupportedCount()
        {
            return this.BUZ.BZt;
        }

        public int GetRotation()
        {
            return (int)this.BUy.BZW;
        }
        public float BottomEdge()
        {
            return this.BUy.BZv.BZQ;
        }
        public float LeftEdge()
        {
            return this.BUy.BZv.BZo;
        }

        public int GetPixelSpan()
        {
            return (int)this.BUy.BZX;
        }
        public float RightEdge()
        {
            return this.BUy.BZv.BZp;
        }
        public float TopEdge()
        {
            return this.BUy.BZv.BZP;
        }

        public int GetCompression()
        {
            return (int)this.BUy.BZw;
        }

        public int GetDefaultIndex()
        {
            return this.BUZ.BZS;
        }
        public TWICapFilterType GetFilterType()
        {
            return (TWICapFilterType)this.BUZ.BZu;
        }
        public int GetCurrentIndex()
        {
            return this.BUZ.BZr;
        }
        public float GetCurrentFloat()
        {
            return this.BUZ.BZq;
        }
        public float GetMaxValue()
        {
            return this.BUZ.BZR;
        }

        public TWICapSetupXFer GetTransferMode()
        {
            return this.BuF;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Each notification is passed on only when a callback is registered; with none set, the
        /// event is ignored.
        /// </summary>
        public override void NotifySourceUIClose()
        {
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
        /// A false return from OnPreTransfer calls O(), the same path used after a rejected image.
        /// </summary>
        public override void HandlePreTransfer()
        {
            if (this.AcquireCallback != null)
            {
                if (!this.AcquireCallback.OnPreTransfer())
                {
                    this.O();
                }
            }
        }
        public override void DeliverBitmap(Bitmap bitmap)
        {
            this.PostTransferBitmap(bitmap);
        }
        /// <summary>
        /// Sends the same callback as NotifySourceUIClose, so both source events reach
        /// OnSourceUIClose.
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
        /// Writes the resolution and frame elements only when BZq is non-zero. Otherwise the result
        /// is the empty parameters element.
        /// </summary>
        string BuildImageParametersXml()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<Image_Parameters>");
            if(this.BUZ.BZq != 0)
            {
                // The Paper attribute takes eight entries of BZT, so that array must hold at least
                // eight values or indexing throws, and BuildTransferXml then returns the error
                // report.
                builder.AppendFormat("<Image_Resolution Angle=\"{0}\" Units=\"{1}\" XResolution=\"{2}\" XResolutionUnits=\"{3}\" YResolution=\"{4}\" YResolutionUnits=\"{5}\" Paper=\"{6},{7},{8},{9},{10},{11},{12},{13},{14}\" AutoSizeDetection=\"{15}\" WidthFactor=\"{16}\" />", this.BUZ.BZq, this.BUZ.BZR, this.BUZ.BZr, this.BUZ.BZS, this.BUZ.BZt,
                        this.BUZ.BZs, this.BUZ.BZT[0], this.BUZ.BZT[1], this.BUZ.BZT[2], this.BUZ.BZT[3], this.BUZ.BZT[4], this.BUZ.BZT[5], this.BUZ.BZT[6], this.BUZ.BZT[7], this.BUZ.BZU ? "True" : "False", this.BUZ.BZu, this.BUZ.BZV);
                builder.AppendFormat("<Imag_Frame Top=\"{0}\" Left=\"{1}\" Bottom=\"{2}\" Right=\"{3}\" Unit=\"{4}\" Duplex=\"{5}\" PixelFlavor=\"{6}\"/>", this.BUy.BZv.BZo, this.BUy.BZv.BZP, this.BUy.BZv.BZp, this.BUy.BZv.BZQ, this.BUy.BZW, this.BUy.BZw, this.BUy.BZX);
            }
            builder.Append("</Image_Parameters>");
            return builder.ToString();
        }
        /// <summary>
        /// Tests a single byte against the character range given in the pattern. Any exception from
        /// decoding or matching counts as a failed test.
        /// </summary>
        bool IsPrintableAscii(byte value)
        {
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(System.Text.Encoding.ASCII.GetString(new byte[] { value }), "^[\x20-\x7e]$");
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Returns the bytes as UTF-8 text when every byte passes IsPrintableAscii, and otherwise
        /// as Base64 with encoded set true. An empty array gives an empty string with encoded
        /// false.
        /// </summary>
        string EncodeBarcodeText(byte[] data, ref bool encoded)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            encoded = false;
            // One failing byte is enough to pick Base64 for the whole buffer, so the scan stops at
            // the first one.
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
                builder.Append(System.Convert.ToBase64String(data));
            }
            else
            {
                builder.Append(System.Text.Encoding.UTF8.GetString(data));
            }
            return builder.ToString();
        }
        string BuildBarcodeParametersXml()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<Barcode_Parameters>");
            
            // The report reads the six barcode-type lists at fixed slots 0 to 5, so every one must
            // exist and hold at least as many entries as the record count (BuH); if any fails, the
            // type element is left out for every record and only the text is written.
            bool hasBarcodeTypes = this.Buh != null && this.Buh.Count > barcodeField5 && this.Buh.A(barcodeField2).Bza != null && this.Buh.A(barcodeField2).Bza.Count >= this.BuH && this.Buh.A(barcodeField5).Bza != null && this.Buh.A(barcodeField5).Bza.Count >= this.BuH && this.Buh.A(barcodeField0).Bza != null && this.Buh.A(barcodeField0).Bza.Count >= this.BuH && this.Buh.A(barcodeField1).Bza != null && this.Buh.A(barcodeField1).Bza.Count >= this.BuH && this.Buh.A(barcodeField4).Bza != null && this.Buh.A(barcodeField4).Bza.Count >= this.BuH && this.Buh.A(barcodeField3).Bza != null && this.Buh.A(barcodeField3).Bza.Count >= this.BuH; 

            for (int i = 0; i < this.BuH; i++)
            {
                // Each group is closed at the end of its own iteration, so N records give N opening
                // and N closing group tags.
                builder.Append("<Barcode_Group>");
                
                if (hasBarcodeTypes)
                {
                    builder.AppendFormat("<Barcode_Type BarcodeType16=\"{0}\" BarcodeType128=\"{1}\" BarcodeType128_11=\"{2}\" BarcodeType128_10=\"{3}\" BarcodeType128_Auto=\"{4}\" BarcodeType39EXT=\"{5}\"/>",
                     this.Buh.A(barcodeField2).Bza.A(i), this.Buh.A(barcodeField5).Bza.A(i), this.Buh.A(barcodeField0).Bza.A(i), this.Buh.A(barcodeField1).Bza.A(i), this.Buh.A(barcodeField4).Bza.A(i), this.Buh.A(barcodeField3).Bza.A(i));                   
                }
                // Text is read by record position from BuI, so a non-empty BuI is taken to hold at
                // least BuH entries.
                if (this.BuI.Count != 0)
                {
                    bool encoded = false;
                    // Trailing NUL characters are trimmed before the printable check, so zero
                    // padding at the end of the device buffer does not force Base64 output.
                    string text = this.EncodeBarcodeText(System.Text.Encoding.ASCII.GetBytes(this.BuI.A(i).TrimEnd(new char[] { '\0' })), ref encoded);
                    builder.Append("<BarcodeText Encoding=\"");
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
        /// The barcode section is written only when BuQ is set. With it clear, only the empty
        /// wrapper element is returned.
        /// </summary>
        string BuildExtendedInfoXml()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<Extended_Image_Bar_Code>");
            if (this.BuQ)
            {
                builder.Append(this.BuildBarcodeParametersXml());
                builder.Append(this.y());
            }
            builder.Append("</Extended_Image_Bar_Code>");
            return builder.ToString();
        }
        /// <summary>
        /// Builds the report passed to OnPostTransfer with each image. If any step throws, the
        /// exception message wrapped in the root element is returned instead, so the callback
        /// always gets a string.
        /// </summary>
        private string BuildTransferXml()
        {
            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder("<XML_Doc>");
                // A file path is written only for file transfer mode, and only when a path has
                // been set.
                if(this.BuP.Length != 0 && (this.BuF == TWICapSetupXFer.TWSX_FILE))
                {
                    builder.Append("<File Path=\"");
                    builder.Append(this.BuP);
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
                return "<XML_Doc>" + e.Message + "</XML_Doc>";
            }

        }

        /// <summary>
        /// When no callback is registered, the bitmap is dropped and no report is built. A false
        /// return from OnPostTransfer calls O().
        /// </summary>
        public override void PostTransferBitmap(Bitmap bitmap)
        {
            if (this.AcquireCallback != null)
            {
                Bitmap processed = PassThroughBitmap(bitmap);
                if (!this.AcquireCallback.OnPostTransfer(processed, this.BuildTransferXml()))
                {
                    this.O();
                }
            }
        }

        /// <summary>
        /// Same rule as HandlePreTransfer: if the handler refuses, O() is called.
        /// </summary>
        public override void HandlePreTransferStart()
        {
            if (AcquireCallback != null)
            {
                if (!AcquireCallback.OnPreTransfer())
                {
                    this.O();
                }
            }
        }

        #endregion
        public void SetCallback(IAcquireCallback callback)
        {
            this.AcquireCallback = callback;
        }
        #region Self code

        /// <summary>
        /// These are the fixed slots in Buh that BuildBarcodeParametersXml reads for each
        /// barcode-type attribute.
        /// </summary>
        int barcodeField0 = 0;
        int barcodeField1 = 1;
        int barcodeField2 = 2;
        int barcodeField3 = 3;
        int barcodeField4 = 4;
        int barcodeField5 = 5;

        protected IAcquireCallback AcquireCallback;

        /// <summary>
        /// Returns the same Bitmap it was given; the callback receives the source's image object.
        /// </summary>
        public Bitmap PassThroughBitmap(Bitmap bitmap)
        {
            return bitmap;
        }
        #endregion
	}
}
