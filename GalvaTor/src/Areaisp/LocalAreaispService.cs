/*
 * Parses the range data file line by line into models. Each line needs exactly four unsigned
 * integer fields: the begin and end addresses as 32-bit numbers, which IPAddressHelper turns into
 * address text, then areaNo and ispNo. Lines that don't fit are skipped silently. Any exception,
 * such as a missing file, makes the method return null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalvaTor.Log;
using GalvaTor.Utils;

namespace GalvaTor.Areaisp
{
    public class LocalAreaispService : IAreaispService
    {
        //
        // Get all Areaisp items
        //
        public List<AreaispModel> GetAllAreaisp()
        {
            try
            {
                // Same file that AreaispService downloads into, resolved against the working
                // directory.
                using (StreamReader sr = File.OpenText(Path.Combine(Environment.CurrentDirectory, "Data\\l3_area_isp.data")))
                {
                    var retList = new List<AreaispModel>();
                    var l3 = String.Empty;
                    while ((l3 = sr.ReadLine()) != null)
                    {
                        // Repeated separators produce empty tokens. For example, "1\t2\t3  4" with
                        // two spaces gives five items and is dropped.
                        var items = l3.Split("\t\n ".ToCharArray());
                        if (items.Length == 4)
                        {
                            AreaispModel model = new AreaispModel();

                            for (int i = 0; i < 4; i++)
                            {
                                uint number = 0;
                                // A token that isn't a valid uint, including an empty one, ends
                                // this line's loop before index 3, so the partly filled model is
                                // never added.
                                if (!UInt32.TryParse(items[i], out number))
                                {
                                    break;
                                }

                                if (i == 0)
                                {
                                    model.ipBegin = IPAddressHelper.Uint32ToString(number);
                                }

                                if (i == 1)
                                {
                                    model.ipEnd = IPAddressHelper.Uint32ToString(number);
                                }

                                if (i == 2)
                                {
                                    model.areaNo = number;
                                }

                                if (i == 3)
                                {
                                    model.ispNo = number;
                                }

                                // The model is added only after the fourth field parses, so every
                                // listed model has all four values set.
                                if (i == 3)
                                {
                                    retList.Add(model);
                                }
                            }
                        }
                    }

                    return retList;
                }
            }
            catch { }
            // Reached only after an exception. An empty or fully invalid file returns an empty
            // list instead.
            return null;
        }
    }
}
