/*
 * Represents a meta change whose loot is a plain string, which is parsed from detail parts or read
 * from and written to binary data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class FMetaChangeString : FMetaChange {

    public string String { get; protected set; }

    public FMetaChangeString() {
    }

    public FMetaChangeString( FMetaChangeString other ) : base( other ) {
        String = other.String;
    }

    public FMetaChangeString( string theString, int quantity ) : base( MetaChangeVerb.Earn, quantity ) {
        String = theString;
    }

    public override string GetLootString() {
        return String;
    }

    public override bool ParseDetail( MetaChangeVerb verb, List<string> detail, int quantity ) {

        if ( !ParseBase( verb, quantity ) ) {
            return false;
        }

        // The detail parts are rejoined with dots, so ["a", "b"] becomes "a.b".
        String = string.Join( ".", detail.ToArray() );

        return true;
    }

    public override bool ReadChildData( FBinReader reader ) {

        // Reads the nullable string in the same form that WriteChildData writes it.
        String = reader.ReadNullableString();

        return true;
    }

    public override void WriteChildData( FBinWriter writer ) {

        writer.WriteNullableString( String );
    }
}
