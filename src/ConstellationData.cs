using System;

// The 88 constellations, all arrays in one order (alphabetical by name): names, genitives,
// abbreviations, and where each constellation's label stands in the sky (Serpens, in two parts,
// has its label on Serpens Caput).
public static class ConstellationData
{
    // Names, as listed in the constellation dropdown and the constellations view.
    public static readonly string[] ConstellationNames =
    {
        "Andromeda", "Antlia", "Apus", "Aquarius",
        "Aquila", "Ara", "Aries", "Auriga",
        "Bootes", "Caelum", "Camelopardalis", "Cancer",
        "Canes Venatici", "Canis Major", "Canis Minor", "Capricornus",
        "Carina", "Cassiopeia", "Centaurus", "Cepheus",
        "Cetus", "Chamaeleon", "Circinus", "Columba",
        "Coma Berenices", "Corona Australis", "Corona Borealis", "Corvus",
        "Crater", "Crux", "Cygnus", "Delphinus",
        "Dorado", "Draco", "Equuleus", "Eridanus",
        "Fornax", "Gemini", "Grus", "Hercules",
        "Horologium", "Hydra", "Hydrus", "Indus",
        "Lacerta", "Leo", "Leo Minor", "Lepus",
        "Libra", "Lupus", "Lynx", "Lyra",
        "Mensa", "Microscopium", "Monoceros", "Musca",
        "Norma", "Octans", "Ophiuchus", "Orion",
        "Pavo", "Pegasus", "Perseus", "Phoenix",
        "Pictor", "Pisces", "Piscis Austrinus", "Puppis",
        "Pyxis", "Reticulum", "Sagitta", "Sagittarius",
        "Scorpius", "Sculptor", "Scutum", "Serpens",
        "Sextans", "Taurus", "Telescopium", "Triangulum",
        "Triangulum Australe", "Tucana", "Ursa Major", "Ursa Minor",
        "Vela", "Virgo", "Volans", "Vulpecula"
    };

    // Genitive forms, as in star names (Alpha Centauri).
    public static readonly string[] GenitiveConstellationNames =
    {
        "Andromedae", "Antliae", "Apodis", "Aquarii",
        "Aquilae", "Arae", "Arietis", "Aurigae",
        "Bootis", "Caeli", "Camelopardalis", "Cancri",
        "Canum Venaticorum", "Canis Majoris", "Canis Minoris", "Capricorni",
        "Carinae", "Cassiopeiae", "Centauri", "Cephei",
        "Ceti", "Chamaeleontis", "Circini", "Columbae",
        "Comae Berenices", "Coronae Australis", "Coronae Borealis", "Corvi",
        "Crateris", "Crucis", "Cygni", "Delphini",
        "Doradus", "Draconis", "Equulei", "Eridani",
        "Fornacis", "Geminorum", "Gruis", "Herculis",
        "Horologii", "Hydrae", "Hydri", "Indi",
        "Lacertae", "Leonis", "Leonis Minoris", "Leporis",
        "Librae", "Lupi", "Lyncis", "Lyrae",
        "Mensae", "Microscopii", "Monocerotis", "Muscae",
        "Normae", "Octantis", "Ophiuchi", "Orionis",
        "Pavonis", "Pegasi", "Persei", "Phoenicis",
        "Pictoris", "Piscium", "Piscis Austrini", "Puppis",
        "Pyxidis", "Reticuli", "Sagittae", "Sagittarii",
        "Scorpii", "Sculptoris", "Scuti", "Serpentis",
        "Sextantis", "Tauri", "Telescopii", "Trianguli",
        "Trianguli Australis", "Tucanae", "Ursae Majoris", "Ursae Minoris",
        "Velorum", "Virginis", "Volantis", "Vulpeculae"
    };

    // Three-letter abbreviations, as in the catalogue.
    public static readonly string[] ConstellationAbbrs =
    {
        "And", "Ant", "Aps", "Aqr", "Aql", "Ara", "Ari", "Aur",
        "Boo", "Cae", "Cam", "Cnc", "CVn", "CMa", "CMi", "Cap",
        "Car", "Cas", "Cen", "Cep", "Cet", "Cha", "Cir", "Col",
        "Com", "CrA", "CrB", "Crv", "Crt", "Cru", "Cyg", "Del",
        "Dor", "Dra", "Equ", "Eri", "For", "Gem", "Gru", "Her",
        "Hor", "Hya", "Hyi", "Ind", "Lac", "Leo", "LMi", "Lep",
        "Lib", "Lup", "Lyn", "Lyr", "Men", "Mic", "Mon", "Mus",
        "Nor", "Oct", "Oph", "Ori", "Pav", "Peg", "Per", "Phe",
        "Pic", "Psc", "PsA", "Pup", "Pyx", "Ret", "Sge", "Sgr",
        "Sco", "Scl", "Sct", "Ser", "Sex", "Tau", "Tel", "Tri",
        "TrA", "Tuc", "UMa", "UMi", "Vel", "Vir", "Vol", "Vul"
    };

    // Right ascension of each label (the approximate centre of the constellation), in hours.
    public static readonly double[] LabelRAs =
    {
        // And Ant Aps Aqr Aql Ara Ari Aur
         0.80, 10.27, 16.15, 22.29, 19.67, 17.37,  2.64,  6.04,
        // Boo Cae Cam Cnc CVn CMa CMi Cap
        14.71,  4.70,  8.86,  8.65, 13.12,  6.83,  7.65, 21.05,
        // Car Cas Cen Cep Cet Cha Cir Col
         8.70,  1.32, 13.07, 22.00,  1.67, 10.69, 14.58,  5.86,
        // Com CrA CrB Crv Crt Cru Cyg Del
        12.79, 18.65, 15.85, 12.44, 11.40, 12.45, 20.59, 20.70,
        // Dor Dra Equ Eri For Gem Gru Her
         5.24, 15.14, 21.19,  3.30,  2.80,  7.07, 22.46, 17.39,
        // Hor Hya Hyi Ind Lac Leo LMi Lep
         3.28, 11.61,  2.34, 21.97, 22.46, 10.67, 10.25,  5.57,
        // Lib Lup Lyn Lyr Men Mic Mon Mus
        15.20, 15.22,  7.99, 18.85,  5.42, 20.96,  7.06, 12.59,
        // Nor Oct Oph Ori Pav Peg Per Phe
        15.90, 23.00, 17.39,  5.58, 19.61, 22.70,  3.18,  0.93,
        // Pic Psc PsA Pup Pyx Ret Sge Sgr
         5.71,  0.48, 22.28,  7.25,  8.95,  3.92, 19.65, 19.10,
        // Sco Scl Sct Ser Sex Tau Tel Tri
        16.89,  0.44, 18.67, 15.75, 10.27,  4.70, 19.32,  2.18,
        // TrA Tuc UMa UMi Vel Vir Vol Vul
        16.08, 23.78, 11.31, 15.00,  9.58, 13.41,  7.80, 20.23
    };

    // Declination of each label (the approximate centre of the constellation), in degrees.
    public static readonly double[] LabelDecs =
    {
        // And Ant Aps Aqr Aql Ara Ari Aur
         37.4, -32.5, -75.3, -10.8,   3.4, -56.6,  20.8,  42.0,
        // Boo Cae Cam Cnc CVn CMa CMi Cap
         31.2, -37.9,  69.4,  19.8,  40.1, -22.1,   6.4, -18.0,
        // Car Cas Cen Cep Cet Cha Cir Col
        -63.2,  62.2, -47.3,  71.0,  -7.2, -79.2, -63.0, -35.1,
        // Com CrA CrB Crv Crt Cru Cyg Del
         23.3, -41.1,  32.6, -18.4, -15.9, -60.2,  44.5,  11.7,
        // Dor Dra Equ Eri For Gem Gru Her
        -59.4,  67.0,   7.8, -28.8, -31.6,  22.6, -46.4,  27.5,
        // Hor Hya Hyi Ind Lac Leo LMi Lep
        -53.3, -14.5, -69.9, -59.7,  46.0,  13.1,  32.1, -19.0,
        // Lib Lup Lyn Lyr Men Mic Mon Mus
        -15.2, -42.7,  47.5,  36.7, -77.5, -36.3,   0.3, -70.2,
        // Nor Oct Oph Ori Pav Peg Per Phe
        -51.4, -82.2,  -7.9,   5.9, -65.8,  19.5,  45.0, -48.6,
        // Pic Psc PsA Pup Pyx Ret Sge Sgr
        -53.5,  13.7, -30.6, -31.2, -27.4, -60.0,  18.9, -28.5,
        // Sco Scl Sct Ser Sex Tau Tel Tri
        -27.0, -32.1,  -9.9,  10.0,  -2.6,  14.9, -51.0,  31.5,
        // TrA Tuc UMa UMi Vel Vir Vol Vul
        -65.4, -65.8,  50.7,  77.7, -47.2,  -4.2, -69.8,  24.4
    };

    public static string AbbreviationForConstellation(string name)
    {
        int index = Array.FindIndex(ConstellationNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        return index >= 0 ? ConstellationAbbrs[index] : "";
    }

    public static string ConstellationForAbbr(string abbr)
    {
        int index = Array.FindIndex(ConstellationAbbrs, a => string.Equals(a, abbr, StringComparison.OrdinalIgnoreCase));
        return index >= 0 ? ConstellationNames[index] : "";
    }
}
