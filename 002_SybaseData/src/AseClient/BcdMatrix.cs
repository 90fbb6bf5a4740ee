/*
 * Builds two lookup tables once for base conversion between decimal and hexadecimal digit strings.
 * Each cell holds the quotient and remainder of one step of long division. Callers must call
 * Initialize before reading dmat or pmat.
 */
namespace Sybase.Data.AseClient
{
    internal class BcdMatrix
    {
    //It contains 2 matrices like power table such as pmat[][]
    //and div table like dmat[][]

        internal static ResultRemainder[,] dmat;
        internal static ResultRemainder[,] pmat;

		private static bool _matrixInitialized = false;
    //Initialize the matrices we want.
        internal static void Initialize()
        {

			short i = 0;
			short j = 0;
            if (!_matrixInitialized)
            {
                // dmat[r,d] holds (r*10+d)/16 and (r*10+d)%16, one step of dividing a decimal
                // digit string by 16, where r is a carried remainder from 0 to 15.
                dmat = new ResultRemainder[16, 10];
                pmat = new ResultRemainder[10, 16];

                for(i = 0; i < 10; i++)
                {
                	for(j = 0; j < 16; j++)
                	{ 
						// pmat[d,h] holds (d*16+h)/10 and (d*16+h)%10, one step of dividing a hex
						// digit string by 10.
						pmat [i,j].result = (i*16 + j)/10;
                    	pmat [i,j].remainder = (i*16 + j)%10 ;
                	}
				}

               for(i = 0; i < 16; i++)
               {
                	for(j = 0; j < 10; j++)
                	{
						dmat [i,j].result = (i*10 + j)/16;
                	    dmat [i,j].remainder = (i*10 + j)%16;
                	}
                }
                
                // After the first fill this flag makes later calls do nothing.
                _matrixInitialized = true;
            }
        }
    }
	
}
